/*
 * Sizes, centers and moves a meeting window. Each time the window becomes visible, a
 * RosterViewModel DataContext with a current meeting decides between the multi-person and
 * one-to-one default sizes, and the window is centered in the work area. On conference room
 * computers the window may also switch to full screen. An optional DragElement lets the user drag
 * the window with the left button and toggle maximize by double-clicking, unless the PIN drop-down
 * is under the mouse. The sidebar and Home flags are bound from outside, and when both are true
 * for a one-to-one meeting the window widens to the multi-person width. Detaching removes the
 * handlers and unregisters from the event manager.
 */
using RenveDex.Controls;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;

using RenveDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace RenveDex.Behaviors
{
    public class MeetingWindowBehavior : Behavior<Window>
    {
        // These control how wide/high the meeting window is.
        private const short DEFAULT_MULTI_WIDTH = 982;
        /// <summary>
        /// The height is the same for both layouts; only the width differs, 662 for one-to-one and
        /// 982 for multi-person meetings.
        /// </summary>
        private const short DEFAULT_MULTI_HEIGHT = 617;
        private const short DEFAULT_ONE_WIDTH = 662;
        private const short DEFAULT_ONE_HEIGHT = 617;

        protected override void OnAttached()
        {
            base.AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
            // DragElement is read once here, so it must be set before the behavior attaches; a
            // value assigned later gets no mouse handlers, since the property has no change
            // callback.
            if (DragElement != null)
            {
                DragElement.MouseLeftButtonDown += DragElement_MouseLeftButtonDown;
                DragElement.MouseDoubleClick += DragElement_MouseDoubleClick;
            }
            base.OnAttached();
        }

        private void DragElement_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click over the PIN drop-down is marked handled and leaves the window state
            // alone, so using the drop-down does not maximize or restore the window.
            if (MeetingPINDropDown != null && MeetingPINDropDown.IsMouseOver)
            {
                e.Handled = true;
                return;
            }
            // Only Normal and Maximized toggle into each other; a Minimized window is left as it
            // is.
            if (AssociatedObject.WindowState == WindowState.Normal)
            {
                AssociatedObject.WindowState = WindowState.Maximized;
            }
            else if (AssociatedObject.WindowState == WindowState.Maximized)
            {
                AssociatedObject.WindowState = WindowState.Normal;
            }
        }

        void DragElement_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove requires the left button to be down, which is why the button state is
                // checked first.
                AssociatedObject.DragMove();
            }
        }

        private void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible resizes and recenters; hiding the window does nothing.
            if (AssociatedObject != null && AssociatedObject.IsVisible)
            {
                var rosterVm = (AssociatedObject.DataContext as RosterViewModel);
                if (rosterVm != null && rosterVm.CurrentMeeting != null)
                {
                    if (rosterVm.CurrentMeeting.IsMultipersonOrScheduled)
                    {
                        AssociatedObject.Width = DEFAULT_MULTI_WIDTH;
                        AssociatedObject.Height = DEFAULT_MULTI_HEIGHT;
                    }
                    else
                    {
                        AssociatedObject.Width = DEFAULT_ONE_WIDTH;
                        AssociatedObject.Height = DEFAULT_ONE_HEIGHT;
                    }
                    //ensure the window doesn't show under the taskbar
                    AssociatedObject.Left = SystemParameters.WorkArea.X + (SystemParameters.WorkArea.Width - AssociatedObject.Width) / 2;
                    // E.g. a work area at (0,0) sized 1920 by 1040 with a 982 by 617 window gives
                    // Left 469 and Top 211.5.
                    AssociatedObject.Top = SystemParameters.WorkArea.Y + (SystemParameters.WorkArea.Height - AssociatedObject.Height) / 2;

                    //conference room computers start the window in full screen mode
                    if (ConfigManager.AppSettings.IsConferenceRoomComputer == true)
                    {
                        // Full screen is turned on only for a EvmevoFullScreenWindow that shows
                        // its full-screen button.
                        var fsWindow = AssociatedObject as EvmevoFullScreenWindow;
                        if( fsWindow != null && fsWindow.ShowFullScreenButton )
                        {
                            fsWindow.FullScreenMode = true;
                        }
                    }

                }
            }
        }

        public ContentControl DragElement
        {
            get { return (ContentControl)GetValue(CanDragElementProperty); }
            set { SetValue(CanDragElementProperty, value); }
        }

        public FrameworkElement MeetingPINDropDown
        {
            get { return (FrameworkElement)GetValue(MeetingPINDropDownProperty); }
            set { SetValue(MeetingPINDropDownProperty, value); }
        }

        public bool IsAttendeesSidebarExpanded
        {
            get { return (bool)GetValue(IsAttendeesSidebarExpandedProperty); }
            set { SetValue(IsAttendeesSidebarExpandedProperty, value); }
        }

        public bool IsMeetingHomeVisible
        {
            get { return (bool)GetValue(IsMeetingHomeVisibleProperty); }
            set { SetValue(IsMeetingHomeVisibleProperty, value); }
        }

        /// <summary>
        /// Registered under the name "DragElement" although the field is called
        /// CanDragElementProperty; the CLR wrapper and bindings both go through this one property.
        /// </summary>
        public static readonly DependencyProperty CanDragElementProperty =
            DependencyProperty.Register("DragElement", typeof(ContentControl), typeof(MeetingWindowBehavior),
            new PropertyMetadata(null));

        public static readonly DependencyProperty MeetingPINDropDownProperty =
            DependencyProperty.Register(
                "MeetingPINDropDown", typeof(FrameworkElement), typeof(MeetingWindowBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The change callback can fire before the behavior is attached, which is why both handlers
        /// return early when AssociatedObject is null.
        /// </summary>
        public static readonly DependencyProperty IsAttendeesSidebarExpandedProperty =
            DependencyProperty.Register("IsAttendeesSidebarExpanded",
                typeof(bool), typeof(MeetingWindowBehavior), new PropertyMetadata(false,
                    (d, e) => { ((MeetingWindowBehavior)d).OnIsAttendeesSidebarExpandedChanged((bool)e.NewValue); }));

        /// <summary>
        /// Defaults to true, so Home counts as visible until a binding says otherwise; with this
        /// default, expanding the sidebar alone can widen a one-to-one window.
        /// </summary>
        public static readonly DependencyProperty IsMeetingHomeVisibleProperty =
            DependencyProperty.Register("IsMeetingHomeVisible",
                typeof(bool), typeof(MeetingWindowBehavior), new PropertyMetadata(true,
                    (d, e) => { ((MeetingWindowBehavior)d).OnIsMeetingHomeVisible((bool)e.NewValue); }));

        /// <summary>
        /// Only ever widens: a one-to-one window already at or above 982 keeps its width, and
        /// collapsing the sidebar does not shrink it back.
        /// </summary>
        private void OnIsAttendeesSidebarExpandedChanged(bool newValue)
        {
            if (AssociatedObject == null)
            {
                return;
            }
            // When we have the 1:1 window open with Home showing and we open the sidebar,
            // we go from single width to multi width
            var rosterVm = (AssociatedObject.DataContext as RosterViewModel);
            if (rosterVm != null && rosterVm.CurrentMeeting != null)
            {
                if (!rosterVm.CurrentMeeting.IsMultipersonOrScheduled)
                {
                    if (newValue == true && this.IsMeetingHomeVisible == true)
                    {
                        // ActualWidth is the rendered width, so a window the user has already
                        // stretched past 982 is not resized.
                        if( AssociatedObject.ActualWidth < DEFAULT_MULTI_WIDTH )
                        {
                            AssociatedObject.Width = DEFAULT_MULTI_WIDTH;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnIsAttendeesSidebarExpandedChanged from the other side, so widening happens
        /// whichever flag turns true last; e.g. with the sidebar already expanded, Home opening at
        /// ActualWidth 662 sets Width to 982.
        /// </summary>
        private void OnIsMeetingHomeVisible(bool newValue)
        {
            if (AssociatedObject == null)
            {
                return;
            }
            // If we open Home (New Chat) with the sidebar expanded
            var rosterVm = (AssociatedObject.DataContext as RosterViewModel);
            if (rosterVm != null && rosterVm.CurrentMeeting != null)
            {
                if (!rosterVm.CurrentMeeting.IsMultipersonOrScheduled)
                {
                    if (newValue == true && this.IsAttendeesSidebarExpanded == true)
                    {
                        if (AssociatedObject.ActualWidth < DEFAULT_MULTI_WIDTH)
                        {
                            AssociatedObject.Width = DEFAULT_MULTI_WIDTH;
                        }
                    }
                }
            }
        }

        protected override void OnDetaching()
        {
            // Removes the handlers added in OnAttached, reading DragElement again to find the
            // element to unhook.
            base.AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
            if (DragElement != null)
            {
                DragElement.MouseLeftButtonDown -= DragElement_MouseLeftButtonDown;
                DragElement.MouseDoubleClick -= DragElement_MouseDoubleClick;
            }
            // Drops every event registration held under this behavior in the event manager.
            EventManager.Instance.UnregisterAll(this);
            base.OnDetaching();
        }
    }
}
