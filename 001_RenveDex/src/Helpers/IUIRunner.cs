/*
 * Mirrors the Dispatcher's Invoke and BeginInvoke overloads for running actions on the UI thread,
 * with optional priority, timeout or a typed argument.
 */
using System;
using System.Windows.Threading;

namespace RenveDex.Helpers
{
    public interface IUIRunner
    {
        void BeginInvoke(DispatcherPriority priority, Action method);
        void Invoke(DispatcherPriority priority, Action method);
        void Invoke(DispatcherPriority priority, TimeSpan timeout, Action method);
        void BeginInvoke(Action method);
        void Invoke(Action method);
        void BeginInvoke<TArg>(Action<TArg> method, TArg arg);
    }
}
