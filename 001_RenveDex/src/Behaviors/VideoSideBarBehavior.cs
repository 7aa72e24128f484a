/*
 * Fits the sidebar window's height to its video panel whenever the member count changes. That
 * change arrives through the MemberCount dependency property or a MemberCountChangedEvent, and
 * both call MemberCountChanged. Resizing is skipped in full-screen mode, so the latest counts are
 * saved and replayed when full screen is exited. A SizeChanged handler keeps the window from
 * growing taller than the panel plus the title bar. The full-screen buttons and the drag element
 * come from dependency properties and are read in OnAttached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using RenveDex.Controls;

namespace RenveDex.Behaviors
{
    /// <summary>
    /// Sizes the video sidebar to its panel as participants join or leave, keeps it topmost, and
    /// handles full-screen toggling and dragging. The AssociatedObject is expected to be a
    /// EvmevoFullScreenWindow.
    /// </summary>
    public class VideoSideBarBehavior : Behavior<Window>
    {
        /// <summary>
        /// This height is added to the panel's desired height to get the window height. For
        /// example, a 152-high panel gives a 180-high window.
        /// </summary>
        private const double WINDOW_TITLE_HEIGHT = 28;
        private const double WINDOW_VIDEO_PANEL_HEIGHT = 152;

        public int MemberCount
        {
            get { return (int)GetValue(MemberCountProperty); }
            set { SetValue(MemberCountProperty, value); }
        }

        public static readonly DependencyProperty MemberCountProperty =
            DependencyProperty.Register("MemberCount", typeof(int), typeof(VideoSideBarBehavior), new PropertyMetadata(0, (d, e) =>
                 {
                     VideoSideBarBehavior behavior = d as VideoSideBarBehavior;
                     behavior.MemberCountChanged((int)e.NewValue, (int)e.OldValue);
                 }));

        /// <summary>
        /// Only set when a count change moves away from a non-zero count. It lets exiting full
        /// screen resize the window once, and is cleared after that.
        /// </summary>
        private bool isMemberCountChanged = false;
        /// <summary>
        /// Set by the first SizeChanged seen in full-screen mode. The next SizeChanged is then
        /// skipped entirely, which also clears the flag.
        /// </summary>
        private bool shouldIgnoreSizeChange = false;
        /// <summary>
        /// These hold the latest counts, and -1 means no change has arrived yet. A going from 0 to
        /// 1 stores the values but does not set isMemberCountChanged.
        /// </summary>
        private int savedNewValue = -1;
        private int savedOldValue = -1;
        public FrameworkElement VideoPanel
        {
            get { return (FrameworkElement)GetValue(VideoPanelProperty); }
            set { SetValue(VideoPanelProperty, value); }
        }

        public static readonly DependencyProperty VideoPanelProperty =
            DependencyProperty.Register("VideoPanel", typeof(FrameworkElement), typeof(VideoSideBarBehavior), new PropertyMetadata(null));

        public Button EnterFullScreenButton
        {
            get { return (Button)GetValue(EnterFullScreenButtonProperty); }
            set { SetValue(EnterFullScreenButtonProperty, value); }
        }

        public static readonly DependencyProperty EnterFullScreenButtonProperty =
            DependencyProperty.Register("EnterFullScreenButton", typeof(Button), typeof(VideoSideBarBehavior), new PropertyMetadata(null));

        public Button ExitFullScreenButton
        {
            get { return (Button)GetValue(ExitFullScreenButtonProperty); }
            set { SetValue(ExitFullScreenButtonProperty, value); }
        }

        public static readonly DependencyProperty ExitFullScreenButtonProperty =
            DependencyProperty.Register("ExitFullScreenButton", typeof(Button), typeof(VideoSideBarBehavior), new PropertyMetadata(null));

        public ContentControl DragElement
        {
            get { return (ContentControl)GetValue(CanDragElementProperty); }
            set { SetValue(CanDragElementProperty, value); }
        }

        public static readonly DependencyProperty CanDragElementProperty =
            DependencyProperty.Register("DragElement", typeof(ContentControl), typeof(VideoSideBarBehavior), new PropertyMetadata(null));

        private void MemberCountChanged(int newValue, int oldValue)
        {
            // The counts are saved even when ResetWindowSize returns early in full screen, so
            // ExitFullScreenButton_Click can apply them later.
            savedNewValue = newValue;
            savedOldValue = oldValue;

            if (oldValue != 0)
                isMemberCountChanged = true;

            ResetWindowSize(newValue, oldValue);
        }

        private void ResetWindowSize(int newValue, int oldValue)
        {
            EvmevoFullScreenWindow win = AssociatedObject as EvmevoFullScreenWindow;
            // Returns when the window is in full-screen mode. If the window is not a
            // EvmevoFullScreenWindow, sizing goes ahead.
            if (win != null && win.FullScreenMode == true)
                return;

            Rect rect = SystemParameters.WorkArea;
            if (VideoPanel != null && AssociatedObject != null)
            {
                // Before the window loads, ActualWidth is still 0, so the declared Width is used
                // to measure the panel.
                double width = AssociatedObject.IsLoaded != false ? AssociatedObject.ActualWidth : AssociatedObject.Width;
                VideoPanel.Measure(new Size(width, rect.Height));
                // The first case is a panel that fits below the current Top. For example, with a
                // work area 1040 high and Top at 100, a panel needing 300 gives Height 328 and Top
                // stays put.
                if ((VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT) < (rect.Height - AssociatedObject.Top))
                {
                    AssociatedObject.Height = VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT;
                    // With two members and a panel measuring exactly 152, the height is overridden
                    // to a fixed 332 instead of 180.
                    if (newValue == 2 && VideoPanel.DesiredSize.Height == WINDOW_VIDEO_PANEL_HEIGHT)
                    {
                        AssociatedObject.Height = 332;
                        return;
                    }
                }
                else if ((VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT) >= (rect.Height - AssociatedObject.Top) && (VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT) <= rect.Height)
                {
                    // The second case is a panel too tall for the space below Top but no taller
                    // than the work area. The window is shifted up to sit on the bottom: with a
                    // 1040 work area, Top 900 and a 300 panel, Height is 328 and Top becomes 712.
                    AssociatedObject.Height = VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT;
                    AssociatedObject.Top = rect.Height - AssociatedObject.Height;
                }
                else if (VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT > rect.Height)
                {
                    // The last case is a panel taller than the whole work area, so the window
                    // fills it from the top.
                    AssociatedObject.Height = rect.Height;
                    AssociatedObject.Top = 0;
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Deactivated += AssociatedObject_Deactivated;
            AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
            AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
            // DragElement and both buttons are dereferenced without checks, so all three must be
            // set before the behavior attaches.
            DragElement.MouseLeftButtonDown += DragElement_MouseLeftButtonDown;
            DragElement.MouseDoubleClick += DragElement_MouseDoubleClick;
            EnterFullScreenButton.Click += EnterFullScreenButton_Click;
            ExitFullScreenButton.Click += ExitFullScreenButton_Click;
            // The video panel's grid announces each change of its tile count.
            RenveDex.Managers.EventManager.Instance.Register<Events.MemberCountChangedEvent>(this, arg => MemberCountChanged(arg.NewValue, arg.OldValue));
        }

        void ExitFullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            EvmevoFullScreenWindow win = AssociatedObject as EvmevoFullScreenWindow;
            if (win != null)
                win.FullScreenMode = false;

            // Replays the saved counts only if a change arrived earlier, since resizing was
            // suppressed while in full screen.
            if (savedNewValue != -1 && savedOldValue != -1 && isMemberCountChanged)
            {
                ResetWindowSize(savedNewValue, savedOldValue);
                isMemberCountChanged = false;
            }
        }

        void EnterFullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            EvmevoFullScreenWindow win = AssociatedObject as EvmevoFullScreenWindow;
            if (win != null)
                win.FullScreenMode = true;
        }

        void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Outside full screen, a window that has grown taller than panel plus title is cut
            // back to that height, so it can shrink but not outgrow its content. Setting Height
            // raises SizeChanged again, but the second pass finds nothing to cut.
            if (!shouldIgnoreSizeChange)
            {
                EvmevoFullScreenWindow win = AssociatedObject as EvmevoFullScreenWindow;
                if (win != null && win.FullScreenMode)
                    shouldIgnoreSizeChange = true;
                else if (AssociatedObject.ActualHeight > VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT)
                    AssociatedObject.Height = VideoPanel.DesiredSize.Height + WINDOW_TITLE_HEIGHT;
            }
            else
                shouldIgnoreSizeChange = false;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Deactivated -= AssociatedObject_Deactivated;
            AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
            DragElement.MouseLeftButtonDown -= DragElement_MouseLeftButtonDown;
            DragElement.MouseDoubleClick -= DragElement_MouseDoubleClick;
            EnterFullScreenButton.Click -= EnterFullScreenButton_Click;
            ExitFullScreenButton.Click -= ExitFullScreenButton_Click;
            RenveDex.Managers.EventManager.Instance.Unregister<Events.MemberCountChangedEvent>(this);
        }

        void AssociatedObject_Deactivated(object sender, EventArgs e)
        {
            EvmevoFullScreenWindow win = AssociatedObject as EvmevoFullScreenWindow;
            if (win != null && win.FullScreenMode == false)
            {
                // Switching Topmost off and back on re-applies the topmost setting after another
                // window takes activation. This is done only outside full screen.
                AssociatedObject.Topmost = false;
                AssociatedObject.Topmost = true;
            }
        }

        void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The same Topmost toggle re-applies the setting each time the window becomes visible.
            if ((bool)e.NewValue == true)
            {
                AssociatedObject.Topmost = false;
                AssociatedObject.Topmost = true;
            }
        }

        void DragElement_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Assumes a EvmevoFullScreenWindow; any other window type throws here. Dragging is
            // blocked in full screen.
            if (!(AssociatedObject as EvmevoFullScreenWindow).FullScreenMode && e.LeftButton == MouseButtonState.Pressed)
                AssociatedObject.DragMove();
            else
                e.Handled = true;
        }

        void DragElement_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EvmevoFullScreenWindow win = AssociatedObject as EvmevoFullScreenWindow;
            // A double-click enters full screen only when the window offers a full-screen button.
            // Marking it handled stops the click from going any further.
            if (win != null && win.ShowFullScreenButton)
            {
                win.FullScreenMode = true;
                e.Handled = true;
            }
        }
    }
}
