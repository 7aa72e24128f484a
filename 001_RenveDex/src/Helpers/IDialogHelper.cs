/*
 * Lets callers show message boxes, custom notification dialogs and a file picker, and receive the
 * outcome through callbacks. ShowDialog reports a MessageBoxResult, while ShowDialogEx reports an
 * int and can also expose the NotificationDialog through dialogCallback. The two ShowDialogEx
 * overloads differ only in taking a WPF ImageSource or a System.Drawing Icon. PopulateDialog fills
 * a given NotificationDialog, takes an extra closeWindow action, and returns the dialog.
 * buttonWidth defaults to NaN.
 */
using System;
using System.Windows;
using RenveDex.Controls;
using RenveDex.ViewModels;
using System.Drawing;

namespace RenveDex.Helpers
{
    public interface IDialogHelper
    {
        void ShowDialog(string caption, string message, MessageBoxButton button, Action<MessageBoxResult> action);
        void ShowDialogEx(BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, System.Windows.Media.ImageSource icon, Action<int> callback = null, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = Double.NaN, bool topmost = false);
        void ShowDialogEx(BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, System.Drawing.Icon icon, Action<int> callback = null, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = Double.NaN, bool topmost = false);
        string ShowFileDialog();
        NotificationDialog PopulateDialog(NotificationDialog dialog, BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, System.Windows.Media.ImageSource icon, Action<int> callback, Action closeWindow, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = Double.NaN, bool topmost = false);
    }
}
