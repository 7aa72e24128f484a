using System;
using System.Windows;
using System.Windows.Threading;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Runs work on the WPF UI dispatcher. The first access binds it to the application's dispatcher,
    /// so the start touches Instance on the UI thread before anything else.
    /// </summary>
    public class UIRunner : IUIRunner
    {
        private static readonly object lockObj = new object();
        private static IUIRunner _instance;
        private readonly Dispatcher _dispatcher;

        public static IUIRunner Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObj)
                    {
                        if (_instance == null)
                        {
                            var app = Application.Current;
                            _instance = new UIRunner(app != null ? app.Dispatcher : Dispatcher.CurrentDispatcher);
                        }
                    }
                }
                return _instance;
            }
        }

        public UIRunner(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void BeginInvoke(DispatcherPriority priority, Action method)
        {
            _dispatcher.BeginInvoke(priority, method);
        }

        public void Invoke(DispatcherPriority priority, Action method)
        {
            // Already on the UI thread the action runs inline, so a nested Invoke cannot deadlock.
            if (_dispatcher.CheckAccess())
            {
                method();
                return;
            }
            _dispatcher.Invoke(method, priority);
        }

        public void Invoke(DispatcherPriority priority, TimeSpan timeout, Action method)
        {
            if (_dispatcher.CheckAccess())
            {
                method();
                return;
            }
            _dispatcher.Invoke(method, priority, System.Threading.CancellationToken.None, timeout);
        }

        public void BeginInvoke(Action method)
        {
            BeginInvoke(DispatcherPriority.Normal, method);
        }

        public void Invoke(Action method)
        {
            Invoke(DispatcherPriority.Normal, method);
        }

        public void BeginInvoke<TArg>(Action<TArg> method, TArg arg)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, method, arg);
        }
    }
}
