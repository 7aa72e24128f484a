/*
 * Turns closing a window into hiding it. While the behavior is attached, each Closing event on the
 * window is cancelled and the window is set to Hidden, so the same instance can be shown again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;

namespace RenveDex.Behaviors
{
    public class BasicWindowCloseBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            this.AssociatedObject.Closing += Window_Closing;
            base.OnAttached();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.AssociatedObject.Visibility = Visibility.Hidden;
        }

        protected override void OnDetaching()
        {
            // Unhooking here stops the window from being kept alive by the handler and restores
            // normal closing.
            this.AssociatedObject.Closing -= Window_Closing;
            base.OnDetaching();
        }
    }
}
