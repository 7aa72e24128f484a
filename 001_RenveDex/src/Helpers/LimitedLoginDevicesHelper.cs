/*
 * Shows an error dialog about a restricted device, with the whitelist token in its text. Pressing
 * the first button (index 0, Copy ID) puts the token on the clipboard; Cancel does nothing.
 */
using RenveDex.ViewModels;
using RenveDex.Properties;

namespace RenveDex.Helpers
{
	public class LimitedLoginDevicesHelper
	{
		public static void ShowLimitedLoginDevicesDialog(BaseViewModel vm, string client_whitelist_token)
		{
			DialogHelper.Instance.ShowDialogEx(vm, Resources.LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Restricted_Device, string.Format(Resources.LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_, client_whitelist_token),
				null, new string[] { Resources.LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Copy_ID, Resources.LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Cancel },
				DialogHelper.ErrorIcon, (ret) =>
				{
					if (ret == 0)
					{
						SystemHelper.CopyToClipboard(client_whitelist_token);
					}
				});
		}

	}
}
