/*
 * Adds a network-diagnostics entry and a separator to the top of a window's system menu and
 * reports a choice of that entry as a NetworkDiagnosticEvent. On Loaded it takes the window
 * handle, hooks the window's message processing and inserts both items; the hook watches
 * WM_SYSCOMMAND for the entry's command id.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Interactivity;
using RenveDex.Events;
using RenveDex.Managers;


namespace RenveDex.Behaviors {
    public class SystemMenuBehavior : Behavior<Window> {
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InsertMenu(IntPtr hmenu, int position, int flags, int item_id, [MarshalAs(UnmanagedType.LPTStr)] string item_text);

        private const int WM_SYSCOMMAND = 0x112;
        private const int MF_SEPARATOR = 0x800;
        private const int MF_STRING = 0x0;
        /// <summary>
        /// MF_BYPOSITION makes InsertMenu treat its position argument as a zero-based index, so the
        /// entry goes first and the separator second.
        /// </summary>
        private const int MF_BYPOSITION = 0x400;

        /// <summary>
        /// Command id that arrives in wParam of WM_SYSCOMMAND when the inserted entry is chosen.
        /// </summary>
        int SYSTEM_NETWORKDIAGNOSTICS_ID = 1;

        protected override void OnAttached() {
            this.AssociatedObject.Loaded += this.AssociatedObject_Loaded;
            base.OnAttached();
        }

        void AssociatedObject_Loaded(object sender, RoutedEventArgs e) {
            IntPtr hwnd = new WindowInteropHelper(this.AssociatedObject).Handle;
            HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
            hwndSource.AddHook(new HwndSourceHook(WndProc));

            // Passing false returns the window's current system menu for changes instead of
            // resetting it.
            IntPtr menu = GetSystemMenu(hwnd, false);
            InsertMenu(menu, 0, MF_BYPOSITION | MF_STRING, SYSTEM_NETWORKDIAGNOSTICS_ID, Properties.Resources.MenuNetworkDiagnostics);
            InsertMenu(menu, 1, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            if (msg == WM_SYSCOMMAND && (int)wParam == SYSTEM_NETWORKDIAGNOSTICS_ID) {
                Managers.EventManager.Instance.Send(new NetworkDiagnosticEvent());
            }
            // Returning zero with handled left false lets the window process every message, this
            // one included, as usual.
            return IntPtr.Zero;
        }

        protected override void OnDetaching() {
            this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
            base.OnDetaching();
        }
    }
}
