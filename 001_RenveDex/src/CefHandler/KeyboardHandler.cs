/*
 * Handles CEF keyboard events for WinForms browsers. Each pre-key event first goes to the
 * IPreKeyHandler, chosen by modifier combination, and a handler that claims the key ends
 * processing. Tab and arrow keys that are not claimed go straight to the page. Any other key is
 * rebuilt as a Win32 window message and passed, on the UI thread, through the application message
 * filters and the control's preprocessing. That outcome is mapped onto CEF's return value and the
 * isKeyboardShortcut flag. OnKeyEvent never handles anything.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using RenveDex.Managers;
using CefSharp;

namespace RenveDex.CefHandler
{
    public class KeyboardHandler : IKeyboardHandler
    {
        private readonly IPreKeyHandler _keyHandler;

        /// <summary>
        /// Win32 window-message IDs used to build the Message handed to WinForms preprocessing.
        /// </summary>
        public const int WM_SYSKEYDOWN = 0x104;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_SYSKEYUP = 0x0105;
        public const int WM_CHAR = 0x102;
        public const int WM_SYSCHAR = 0x106;

        /// <summary>
        /// Win32 virtual-key codes, compared with windowsKeyCode here and in the IPreKeyHandler
        /// implementations.
        /// </summary>
        public const int VK_TAB = 0x09;
        public const int VK_LEFT = 0x25;
        public const int VK_UP = 0x26;
        public const int VK_RIGHT = 0x27;
        public const int VK_DOWN = 0x28;

        public const int VK_E = 0x45;
        public const int VK_F = 0x46;
        public const int VK_I = 0x49;
        public const int VK_J = 0x4A;
        public const int VK_M = 0x4D;
        public const int VK_N = 0x4E;
        public const int VK_L = 0x4C;
        public const int VK_O = 0x4F;
        public const int VK_R = 0x52;
        public const int VK_S = 0x53;
        public const int VK_T = 0x54;
        public const int VK_V = 0x56;
        public const int VK_W = 0x57;
        public const int VK_Y = 0x59;

        public const int VK_OemPlus = 0xbb;
        public const int VK_OemMinus = 0xbd;
        public const int VK_OemPeriod = 0xbe;
        public const int VK_0 = 0x30;
        public const int VK_SPACE = 0x20;
        public const int VK_F4 = 0x73;

        public KeyboardHandler(IPreKeyHandler keyHandler)
        {
            // The handler is required, because every pre-key event is offered to it.
            if (keyHandler == null)
            {
                throw new ArgumentNullException("key handler is null");
            }
            _keyHandler = keyHandler;
        }

        /// <summary>
        /// If the browser or control has been disposed mid-event, the key is logged and consumed by
        /// returning true.
        /// </summary>
        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            try
            {
                return HandlePreKeyEvent(browserControl, browser, type, windowsKeyCode, nativeKeyCode, modifiers, isSystemKey, ref isKeyboardShortcut);
            }
            catch (ObjectDisposedException ex)
            {
                LogManager.Instance.LogWarning("OnPreKeyEvent:: failed to handle the pre key event because " + ex.Message);
                return true;
            }
        }

        private bool HandlePreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode,
            int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Stays false unless WinForms preprocessing reports that it needs the message.
            isKeyboardShortcut = false;

            // The order matters: Ctrl+Shift is checked before Ctrl+Alt, and both before Ctrl
            // alone. A key the handler does not claim falls through to the code below instead of
            // returning.
            if (modifiers.HasFlag(CefEventFlags.ControlDown) && modifiers.HasFlag(CefEventFlags.ShiftDown))
            {
                if (_keyHandler.HandleCtrlShift(windowsKeyCode))
                {
                    return true;
                }
            }
            else if (modifiers.HasFlag(CefEventFlags.ControlDown) && modifiers.HasFlag(CefEventFlags.AltDown))
            {
                if (_keyHandler.HandleCtrlAlt(windowsKeyCode))
                {
                    return true;
                }
            }
            else if (modifiers.HasFlag(CefEventFlags.ControlDown))
            {
                if (_keyHandler.HandleCtrl(windowsKeyCode))
                {
                    return true;
                }
            }
            else if (modifiers.HasFlag(CefEventFlags.AltDown))
            {
                if (_keyHandler.HandleAlt(windowsKeyCode))
                {
                    return true;
                }
            }

            // Tab and arrow keys return false so CEF gives them to the page. They skip WinForms
            // preprocessing entirely.
            if (windowsKeyCode == VK_TAB || windowsKeyCode == VK_LEFT || windowsKeyCode == VK_UP || windowsKeyCode == VK_DOWN || windowsKeyCode == VK_RIGHT)
            {
                return false;
            }

            const bool suppressKeyPressNoBrowser = false;
            var browseControl = browserControl as Control;

            int msgType = 0;
            // The event kind and the system-key flag pick the message. For example, a RawKeyDown
            // with isSystemKey becomes WM_SYSKEYDOWN. An unknown kind fails the assertion and
            // leaves msgType at 0.
            switch (type)
            {
                case KeyType.RawKeyDown:
                    if (isSystemKey)
                    {
                        msgType = WM_SYSKEYDOWN;
                    }
                    else
                    {
                        msgType = WM_KEYDOWN;
                    }

                    break;

                case KeyType.KeyUp:
                    if (isSystemKey)
                    {
                        msgType = WM_SYSKEYUP;
                    }
                    else
                    {
                        msgType = WM_KEYUP;
                    }

                    break;

                case KeyType.Char:
                    if (isSystemKey)
                    {
                        msgType = WM_SYSCHAR;
                    }
                    else
                    {
                        msgType = WM_CHAR;
                    }

                    break;

                default:
                    Trace.Assert(false);
                    break;
            }

            PreProcessControlState messageNeeded = PreProcessControlState.MessageNotNeeded;
            // A disposed control gets true, which consumes the key instead of sending a message to
            // a dead handle.
            if (browseControl.IsDisposed)
            {
                LogManager.Instance.LogWarning("KeyboardHandler:: failed to send the key to browser control because it has been disposed.");
                return true;
            }

            // Invoke is synchronous, so messageNeeded is set before it is read below. The CEF
            // thread blocks until the UI thread has run the lambda.
            browseControl.Invoke(new Action(() =>
            {
                var msg = new Message
                {
                    HWnd = browseControl.Handle,
                    Msg = msgType,
                    WParam = new IntPtr(windowsKeyCode),
                    LParam = new IntPtr(nativeKeyCode)
                };

                // A true result means an application message filter consumed the message. That is
                // treated the same as the control processing it.
                if (Application.FilterMessage(ref msg))
                {
                    messageNeeded = PreProcessControlState.MessageProcessed;
                    return;
                }

                messageNeeded = browseControl.PreProcessControlMessage(ref msg);
            }));

            // MessageNeeded marks the key as a shortcut and returns false. MessageProcessed
            // consumes the key. MessageNotNeeded returns false.
            if (messageNeeded == PreProcessControlState.MessageNeeded)
            {
                isKeyboardShortcut = true;
            }
            else if (messageNeeded == PreProcessControlState.MessageProcessed)
            {
                return true;
            }

            return suppressKeyPressNoBrowser;
        }

        /// <summary>
        /// Key events are never consumed here; all handling happens in OnPreKeyEvent.
        /// </summary>
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }
    }
}
