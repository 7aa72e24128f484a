/*
 * Runs a WPF Dispatcher on its own background thread so that work can be queued to it through the
 * Dispatcher property. The constructor blocks until the thread has published its dispatcher.
 * Dispose shuts the dispatcher down and waits for the thread's loop to end.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class EvmevoDispatcherThread : IDisposable
    {
        private ManualResetEvent _terminated = new ManualResetEvent(false);
        public Dispatcher Dispatcher { get; private set; }
        public EvmevoDispatcherThread(string threadName, ThreadPriority priority = ThreadPriority.Normal)
        {
            var started = new ManualResetEvent(false);
            new Thread(() => OnThreadStart(threadName, started))
            {
                IsBackground = true,
                Name = threadName,
                Priority = priority
            }.Start();
            // Waits here so that Dispatcher is non-null once the constructor returns.
            started.WaitOne();
        }

        private void OnThreadStart(string threadName, ManualResetEvent resetEvent)
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            // Signalled before Run, because Run blocks until shutdown.
            resetEvent.Set();
            int threadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                LogManager.Instance.LogInfo(string.Format("EvmevoDispatcherThread:: Starting dispatcher for thread [{0}] {1}", threadId, threadName), false);
                Dispatcher.Run();
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError(string.Format("EvmevoDispatcherThread:: Failed Execute Dispatcher for thread name: {0}, thread id: {1}. Exception: {2}", threadName, threadId, e.Message));
            }
            _terminated.Set();
        }

        public void Dispose()
        {
            Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            // Blocks until OnThreadStart sets _terminated after Run returns or throws; calling
            // Dispose from the dispatcher's own thread would wait on itself.
            _terminated.WaitOne();
        }
    }
}
