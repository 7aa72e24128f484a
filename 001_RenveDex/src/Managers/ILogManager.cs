/*
 * A logging facade with Info, Warning and Error levels. Each level accepts a string, two or three
 * objects, or a params array. Only the fixed-argument Info overloads accept inDebugOnly, which
 * defaults to false. Assert, Flush, and the System.Diagnostics trace listener collection complete
 * the surface.
 */
using System;
using System.Diagnostics;
using System.Windows;
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Instrumentation;
using RenveDex.Models;
using RenveDex.ViewModels;

namespace RenveDex.Managers
{
    public interface ILogManager
    {
        void LogInfo(String message, bool inDebugOnly = false);
        void LogInfo(Object arg0, Object arg1, bool inDebugOnly = false);
        void LogInfo(Object arg0, Object arg1, Object arg2, bool inDebugOnly = false);
        void LogInfo(params Object[] args);
        void LogWarning(String message);
        void LogWarning(Object arg0, Object arg1);
        void LogWarning(Object arg0, Object arg1, Object arg2);
        void LogWarning(params Object[] args);
        void LogError(String message);
        void LogError(Object arg0, Object arg1);
        void LogError(Object arg0, Object arg1, Object arg2);
        void LogError(params Object[] args);
        void Assert(bool message);
        void Flush();
        TraceListenerCollection GetListeners();
    }
}
