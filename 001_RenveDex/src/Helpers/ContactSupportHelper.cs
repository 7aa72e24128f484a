/*
 * Opens the user's mail client with a prefilled support message, or falls back to a dialog that
 * lets the user copy the message to the clipboard. Contact checks the registry for a default mail
 * client before launching a mailto URI. SendEmailManually is reached both when no client is set
 * and when the launch throws.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;
using RenveDex.Managers;
using RenveDex.Controls;

namespace RenveDex.Helpers
{
    public static class ContactSupportHelper
    {
        public static void Contact(string subject, string message)
        {
            // Registry.GetValue returns null when the key is missing, and the String.Empty default
            // when the key has no default value, so both cases count as no mail client.
            var result = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Clients\Mail", "", String.Empty);
            if (result != null && !String.IsNullOrEmpty(result.ToString()))
            {
                try
                {
                    // A null subject or message becomes empty text because Uri.EscapeDataString
                    // rejects null.
                    ProcessStartHelper.StartProcess(
                        "mailto:support@helpdesk.example?subject=" + Uri.EscapeDataString(subject ?? String.Empty) + "&body=" + Uri.EscapeDataString(message ?? String.Empty),
                        "Error load email application...",
                        null
                    );
                }
                catch
                {
                    SendEmailManually(message);
                }
            }
            else
            {
                SendEmailManually(message);
            }
        }

        private static void SendEmailManually(string message)
        {
            DialogHelper.Instance.ShowDialogEx(
                null,
                Properties.Resources.ContactSupportHelper_SendEmailManually_Unable_to_email_Message,
                String.Format(Properties.Resources.ContactSupportHelper_SendEmailManually_Windows_default_email_program_has_not_been_set___Send_an_email_to_support_evmevo_com_using__Evmevo_Network_Diagnostics__as_the_subject__with_this_diagnostic_message_),
                String.Empty,
                new string[]
                {
                    Properties.Resources.ContactSupportHelper_SendEmailManually_Copy_To_Clipboard,
                    Properties.Resources.ContactSupportHelper_SendEmailManually_Cancel
                },
                DialogHelper.ErrorIcon,
                (ret) =>
                {
                    // Index 0 is the first button, Copy To Clipboard; Cancel does nothing.
                    if (ret == 0)
                    {
                        System.Windows.Forms.Clipboard.SetText(message);
                    }
                },
                null,
                null,
                double.NaN,
                false
            );
        }
    }
}
