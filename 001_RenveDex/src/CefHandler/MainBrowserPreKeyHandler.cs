/*
 * Shortcuts for the main browser. Ctrl and Ctrl+Shift combinations run JavaScript in the page, and
 * Alt+Space raises an event to open the window context menu. Ctrl+Alt is never claimed. Returning
 * true stops any further handling, both in KeyboardHandler and in the WPF PreviewKeyDown path.
 */
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;

namespace RenveDex.CefHandler
{
    public class MainBrowserPreKeyHandler : IPreKeyHandler
    {
        /// <summary>
        /// Ctrl+Tab selects the next room or conversation. HandleCtrlShift pairs it with
        /// Ctrl+Shift+Tab for the previous one.
        /// </summary>
        public bool HandleCtrl(int keyCode)
        {
            switch (keyCode)
            {
                case KeyboardHandler.VK_TAB:
                    JSInjectionHelper.EvaluateSelectNextRoomOrConversationScript();
                    return true;
                case KeyboardHandler.VK_F:
                    JSInjectionHelper.EvaluateFocusSearchScript();
                    return true;
                case KeyboardHandler.VK_OemPlus:
                    JSInjectionHelper.EvaluateZoomInScript();
                    return true;
                case KeyboardHandler.VK_OemMinus:
                    JSInjectionHelper.EvaluateZoomOutScript();
                    return true;
                case KeyboardHandler.VK_0:
                    JSInjectionHelper.EvaluateResetFontSizeScript();
                    return true;
                case KeyboardHandler.VK_O:
                    JSInjectionHelper.EvaluateShowRoomsScript();
                    return true;
                case KeyboardHandler.VK_T:
                    JSInjectionHelper.EvaluateShowCreateNewConversationScript();
                    return true;
                case KeyboardHandler.VK_R:
                    JSInjectionHelper.EvaluateShowCreateNewRoomScript();
                    return true;
                case KeyboardHandler.VK_L:
                    JSInjectionHelper.EvaluateShowContactsScript();
                    return true;
                case KeyboardHandler.VK_N:
                    JSInjectionHelper.EvaluateShowInviteContactScript();
                    return true;
                case KeyboardHandler.VK_W:
                    JSInjectionHelper.EvaluateHideRoomOrConversationScript();
                    return true;
            }

            // An unclaimed key returns false, so KeyboardHandler goes on to message preprocessing.
            return false;
        }

        public bool HandleCtrlAlt(int keyCode)
        {
            return false;
        }

        /// <summary>
        /// Ctrl+Shift combinations for joining, starting and scheduling meetings, plus reverse Tab
        /// navigation.
        /// </summary>
        public bool HandleCtrlShift(int keyCode)
        {
            switch (keyCode)
            {
                case KeyboardHandler.VK_TAB:
                    JSInjectionHelper.EvaluateSelectPreviousRoomOrConversationScript();
                    return true;
                case KeyboardHandler.VK_J:
                    JSInjectionHelper.EvaluateShowJoinMeetingScript();
                    return true;
                case KeyboardHandler.VK_M:
                    JSInjectionHelper.EvaluateShowStartMeetingScript();
                    return true;
                case KeyboardHandler.VK_S:
                    JSInjectionHelper.EvaluateShowScheduleMeetingScript();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only Alt+Space is claimed. The menu is opened by whoever listens for
        /// OpenWindowsContextMenuEvent.
        /// </summary>
        public bool HandleAlt(int keyCode)
        {
            if (keyCode == KeyboardHandler.VK_SPACE)
            {
                EventManager.Instance.Send(new OpenWindowsContextMenuEvent());
                return true;
            }

            return false;
        }
    }
}
