using RenveDex.Properties;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Tells the user that a feature needs the Pro plan, offering to contact sales.
    /// </summary>
    public static class PaywallSettingHelper
    {
        public static void ShowPaywallSettingDisabledDialog(string message)
        {
            string title = Resources.PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Evmevo_Pro_Required;
            DialogHelper.Instance.ShowDialogEx(null, title, message, string.Empty,
                new[] { Resources.PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Contact_Sales, Resources.PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Cancel },
                DialogHelper.InfoIcon,
                ret =>
                {
                    if (ret == 0)
                    {
                        ContactSupportHelper.Contact(title, message);
                    }
                },
                null, 0);
        }
    }
}
