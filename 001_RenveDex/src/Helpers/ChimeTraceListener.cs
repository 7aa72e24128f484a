using System;
using System.Security.Principal;
using RenveDex.Managers;
using Microsoft.VisualBasic.Logging;

namespace RenveDex.Helpers
{
    /// <summary>
    /// A class that wraps the Microsoft FileLogTraceListener to provide a sanitized logger for sensitive information.
    /// </summary>
    public class ChimeTraceListener : FileLogTraceListener
    {
        private static readonly string _appFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private const string _mask = "***";
        private static string _runAsUser = string.Empty;
        private static string _currentUser = string.Empty;

        /// <summary>
        /// Both names are static, so each new listener overwrites the values used by every instance
        /// and by Sanitize.
        /// </summary>
        public ChimeTraceListener()
        {
            try
            {
                var thisWindowsIdentity = WindowsIdentity.GetCurrent();
                if (thisWindowsIdentity != null)
                    _runAsUser = GetUserName(thisWindowsIdentity.Name);

                var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                if (currentWindowsIdentity != null)
                    _currentUser = GetUserName(currentWindowsIdentity.Name);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Failed to get user name, ex = ", e.Message);
            } 
        }

        private string GetUserName(string user)
        {
            var elements = user.Split('\\');
            if (elements.Length > 1)
                return elements[1];
            return user;
        }

        /// <summary>Write a sanitized message override of FileLogTraceListener to prevent leaking private data on read reciepts via sip conversations.</summary>
        /// <param name="message"></param>
        public override void WriteLine(string message)
        {
            string result = Sanitize(message);
            base.WriteLine(result);
        }

        /// <summary>Remove the username which is running the app from the logs and replace it with a mask.</summary>
        /// <param name="message"></param>
        public static string Sanitize(string message)
        {
            var tempMessage = message.Replace(_runAsUser, _mask);
            if(!string.Equals(_runAsUser, _currentUser))
                tempMessage = tempMessage.Replace(_currentUser, _mask);

            if (tempMessage.Length == message.Length) // if the tempMessage was changed, stop senitizing
                tempMessage = tempMessage.Replace(_appFolder, _mask);
            return tempMessage;
        }
    }
}
