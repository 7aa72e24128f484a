using System.Windows;
using MahApps.Metro.Controls;

namespace RenveDex.Controls
{
    /// <summary>
    /// Meeting window that can cover the whole screen: FullScreenMode hides the frame and
    /// maximizes, and turning it off restores the frame, size mode and state from before.
    /// ShowFullScreenButton tells the behaviors whether full screen is offered for this window.
    /// </summary>
    public class EvmevoFullScreenWindow : MetroWindow
    {
        public static readonly DependencyProperty FullScreenModeProperty = DependencyProperty.Register(nameof(FullScreenMode), typeof(bool), typeof(EvmevoFullScreenWindow), new PropertyMetadata(false, (d, e) => ((EvmevoFullScreenWindow)d).ApplyFullScreen((bool)e.NewValue)));

        public static readonly DependencyProperty ShowFullScreenButtonProperty = DependencyProperty.Register(nameof(ShowFullScreenButton), typeof(bool), typeof(EvmevoFullScreenWindow), new PropertyMetadata(true));

        private WindowStyle savedStyle;
        private ResizeMode savedResizeMode;
        private WindowState savedState;

        public bool FullScreenMode
        {
            get { return (bool)GetValue(FullScreenModeProperty); }
            set { SetValue(FullScreenModeProperty, value); }
        }

        public bool ShowFullScreenButton
        {
            get { return (bool)GetValue(ShowFullScreenButtonProperty); }
            set { SetValue(ShowFullScreenButtonProperty, value); }
        }

        private void ApplyFullScreen(bool fullScreen)
        {
            if (fullScreen)
            {
                savedStyle = WindowStyle;
                savedResizeMode = ResizeMode;
                savedState = WindowState;
                // The frame goes before maximizing, so the maximized window also covers the taskbar.
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowStyle = savedStyle;
                ResizeMode = savedResizeMode;
                WindowState = savedState;
            }
        }
    }
}
