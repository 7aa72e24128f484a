using System;
using System.Diagnostics;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Hands a URL or file to the shell; a failure is logged with the caller's message and passed to
    /// onError when one is given.
    /// </summary>
    public static class ProcessStartHelper
    {
        public static void StartProcess(string fileName, string errorLogMessage, Action<Exception> onError = null)
        {
            try
            {
                Process.Start(fileName);
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(errorLogMessage, " ", ex.Message);
                onError?.Invoke(ex);
            }
        }
    }
}
