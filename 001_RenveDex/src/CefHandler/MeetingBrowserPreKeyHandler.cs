/*
 * Shortcuts for the meeting browser. Ctrl and Ctrl+Alt combinations run commands on the roster
 * view model of the AppWindowViewModel singleton. The zoom and reset keys run the same scripts as
 * the main browser. Ctrl+Shift and Alt alone are never claimed, so such keys fall through to
 * KeyboardHandler's message preprocessing.
 */
using RenveDex.ViewModels;
using RenveDex.Events;
using RenveDex.Helpers;

namespace RenveDex.CefHandler
{
    public class MeetingBrowserPreKeyHandler : IPreKeyHandler
    {
        public bool HandleCtrl(int keyCode)
        {
            switch (keyCode)
            {
                case KeyboardHandler.VK_Y:
                    // Most commands receive CommandRestriction.ControlExcluded as their parameter.
                    // SideBarDisplayCommand and ShowMeetingInfoCommand receive null.
                    AppWindowViewModel.Instance.RosterViewModel.ToggleMuteCommand.Execute(CommandRestriction.ControlExcluded);
                    return true;
                case KeyboardHandler.VK_OemPeriod:
                    AppWindowViewModel.Instance.RosterViewModel.SideBarDisplayCommand.Execute(null);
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
            }

            return false;
        }

        public bool HandleCtrlAlt(int keyCode)
        {
            switch (keyCode)
            {
                case KeyboardHandler.VK_V:
                    AppWindowViewModel.Instance.RosterViewModel.ViewVideoCommand.Execute(CommandRestriction.ControlExcluded);
                    return true;
                case KeyboardHandler.VK_S:
                    AppWindowViewModel.Instance.RosterViewModel.OpenScreenShareOptionsCommand.Execute(CommandRestriction.ControlExcluded);
                    return true;
                case KeyboardHandler.VK_O:
                    AppWindowViewModel.Instance.RosterViewModel.OpenMoreOptionsCommand.Execute(CommandRestriction.ControlExcluded);
                    return true;
                case KeyboardHandler.VK_E:
                    AppWindowViewModel.Instance.RosterViewModel.EndOrLeaveCallCommand.Execute(CommandRestriction.ControlExcluded);
                    return true;
                case KeyboardHandler.VK_I:
                    AppWindowViewModel.Instance.RosterViewModel.ShowMeetingInfoCommand.Execute(null);
                    return true;
            }
            return false;
        }

        public bool HandleCtrlShift(int keyCode)
        {
            return false;
        }

        public bool HandleAlt(int keyCode)
        {
            return false;
        }
    }
}
