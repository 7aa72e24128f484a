/*
 * Shuts the WPF app down after first starting a background thread that sleeps 2000 ms (0x7d0) and
 * then calls Environment.Exit(0) in case normal shutdown has not ended the process.
 */
namespace RenveDex.Helpers
{
    using RenveDex.Managers;
    using System;
    using System.Threading;
    using System.Windows;

    public class ShutdownHelper
    {
        public static void ShutdownApp()
        {
            new Thread(new ThreadStart(ShutdownHelper.TimedHardExit)) { IsBackground = true }.Start();
            Application.Current.Dispatcher.InvokeShutdown();
            Application.Current.Shutdown();
        }

        private static void TimedHardExit()
        {
            Thread.Sleep(0x7d0);
            LogManager.Instance.LogInfo("ShutdownHelper:: App shutdown using hard exit..", false);
            Environment.Exit(0);
        }
    }
}
