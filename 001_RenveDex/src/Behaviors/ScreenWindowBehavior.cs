/*
 * Forwards the closing and resizing of the attached window to handleWindowEvent. The DataContext
 * is read at each event, so a view model set after attaching still receives them, and a
 * DataContext of any other type gets nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using RenveDex.ViewModels;

namespace RenveDex.Behaviors
{
    /// <summary>
    /// Hands the closing and the new size of the screen viewer window to its ScreenClientViewModel.
    /// </summary>
    public class ScreenWindowBehavior : Behavior<Window>
    {
        /// <summary>
        /// Lets the single handleWindowEvent entry point tell closing from resizing.
        /// </summary>
        public enum ScreenWindowBehaviorEvent
        {
            EventWindowClosing,
            EventWindowResized
        }

        protected override void OnAttached()
        {
            this.AssociatedObject.Closing += Window_Closing;
            this.AssociatedObject.SizeChanged += Window_SizeChanged;
            base.OnAttached();
        }

        /// <summary>
        /// The CancelEventArgs is not passed on, so the view model cannot cancel the close from
        /// here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (this.AssociatedObject.DataContext as ScreenClientViewModel)?.handleWindowEvent(ScreenWindowBehaviorEvent.EventWindowClosing, null);
        }

        /// <summary>
        /// The new size goes as a two-element array of width then height, e.g. an 800 by 600 window
        /// gives [800, 600].
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (this.AssociatedObject.DataContext as ScreenClientViewModel)?.handleWindowEvent(ScreenWindowBehaviorEvent.EventWindowResized,
                new[] { e.NewSize.Width, e.NewSize.Height });
        }

        /// <summary>
        /// Unhooks both handlers, so the window no longer refers to this behavior.
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.Closing -= Window_Closing;
            this.AssociatedObject.SizeChanged -= Window_SizeChanged;
            base.OnDetaching();
        }
    }
}
