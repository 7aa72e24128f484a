using MahApps.Metro.Controls;
using System.Windows;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Events;
using System.Windows.Input;
using RenveDex.Helpers;
using System.Windows.Controls;

namespace RenveDex.Views {
    /// <summary>
    /// Interaction logic for AppWindow.xaml
    /// </summary>
    public partial class AppWindow : MetroWindow {
        public AppWindow() {
            InitializeComponent();

            //Register an event to open context menu
            EventManager.Instance.Register<OpenWindowsContextMenuEvent>(this, (evt) => {
                OpenContextMenu();
            });
        }


        /// <summary>
        /// Method to open application context menu with keyboard shortcuts
        /// </summary>
        private void OpenContextMenu() {

            // Focus and input run on the UI thread, since the event may be raised from another
            // thread.
            UIRunner.Instance.BeginInvoke(() => {
                mnuFile.Focus();
                WindowsInput.InputSimulator iSim = new WindowsInput.InputSimulator();
                // Alt+Space is the system shortcut for the window menu, so the keystroke is sent
                // to whatever window has focus; mnuFile is focused first so this window receives
                // it.
                iSim.Keyboard.ModifiedKeyStroke(WindowsInput.Native.VirtualKeyCode.MENU, WindowsInput.Native.VirtualKeyCode.SPACE);
            });
        }
    }

}
