/*
 * Turns the attached window into a tool-style window that is kept on the top edge of the screen.
 * Left-dragging starts a drag move from Top 0, and releasing the left button puts Top back to 0.
 * The pointer entering an inactive window activates it. The handle-based style change waits for
 * Loaded, and each handler hooked in OnAttached is unhooked in OnDetaching.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using RenveDex.Controls;

namespace RenveDex.Behaviors
{
    public class PresenterControlBehavior : Behavior<Window>
    {
		[DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Each subscription here is mirrored by an unsubscribe in OnDetaching.
        /// </summary>
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.MouseMove += AssociatedObject_MouseMove;
            AssociatedObject.PreviewMouseLeftButtonUp += AssociatedObject_MouseLeftButtonUp;
            AssociatedObject.MouseEnter += AssociatedObject_MouseEnter;

            base.OnAttached();
        }

        void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.AssociatedObject.IsActive)
                return;

            this.AssociatedObject.Activate();
        }

		private const int GWL_EXSTYLE = (-20);
		private const int WS_EX_TOOLWINDOW = 0x00000080;

        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle is taken here because the window has one by the time Loaded fires.
            WindowInteropHelper wndHelper = new WindowInteropHelper(this.AssociatedObject);

            // SetWindowLong replaces the whole extended-style value with WS_EX_TOOLWINDOW alone,
            // and any other extended-style bits are dropped.
            SetWindowLong(wndHelper.Handle, GWL_EXSTYLE, WS_EX_TOOLWINDOW);
        }

        void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.AssociatedObject.Top = 0;
        }

        void AssociatedObject_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, so the check comes first. Top
            // is reset just before the drag begins.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.AssociatedObject.Top = 0;
                this.AssociatedObject.DragMove();
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.MouseMove -= AssociatedObject_MouseMove;
            AssociatedObject.PreviewMouseLeftButtonUp -= AssociatedObject_MouseLeftButtonUp;
            AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;

            base.OnDetaching();
        }
    }
}
