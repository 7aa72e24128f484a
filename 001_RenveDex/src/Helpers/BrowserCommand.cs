/*
 * Lists the three clipboard editing commands: cut, copy and paste.
 */
using RenveDex.Controls;
using CefSharp;
using CefSharp.Wpf;

namespace RenveDex.Helpers
{
    public enum BrowserCommand
    {
        Cut,
        Copy,
        Paste
    }
}
