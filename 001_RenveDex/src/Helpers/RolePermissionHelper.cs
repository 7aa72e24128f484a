/*
 * Shows an error dialog for a feature blocked by role permissions, with a localized title, the
 * given message, one localized OK button and the error icon; vm may be null.
 */
namespace RenveDex.Helpers
{
    using RenveDex.Controls;
    using RenveDex.ViewModels;
    using System;

    public class RolePermissionHelper
    {
        public static void ShowRolePermissionDisabledDialog(string errorMessage, BaseViewModel vm = null)
        {
            DialogHelper.Instance.ShowDialogEx(vm, RenveDex.Properties.Resources.RolePermissionHelper_ShowRolePermissionDisabledDialog_Feature_Disabled, errorMessage, string.Empty, new string[] { RenveDex.Properties.Resources.RolePermissionHelper_ShowRolePermissionDisabledDialog_OK }, DialogHelper.ErrorIcon, null, null, null, double.NaN, false);
        }
    }
}
