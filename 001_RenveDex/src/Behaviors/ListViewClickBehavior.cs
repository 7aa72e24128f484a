/*
 * Makes the Return key select the ListView item that currently has keyboard focus, and swallows
 * right-button presses before the list handles them. Handlers are wired in OnAttached and removed
 * in OnDetaching.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Controls.Primitives;

namespace RenveDex.Behaviors
{
    public class ListViewClickBehavior : Behavior<ListView>
    {
        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseRightButtonDown += AssociatedObject_PreviewMouseRightButtonDown;
            AssociatedObject.KeyUp += AssociatedObject_KeyUp;

            base.OnAttached();
        }

        void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
            // On key release, the focused element in the key source's focus scope is looked up. If
            // it is an item container, its index becomes the selection. A container that is not
            // this list's yields -1 and clears the selection.
            if (e.Key == Key.Return)
            {
                DependencyObject originalSource = e.OriginalSource as DependencyObject;
                if (originalSource != null)
                {
                    DependencyObject scope = FocusManager.GetFocusScope(originalSource);
                    if (scope != null)
                    {
                        ListBoxItem item = FocusManager.GetFocusedElement(scope) as ListBoxItem;
                        if (item != null)
                        {
                            int selectedItemIndex = AssociatedObject.ItemContainerGenerator.IndexFromContainer(item);
                            AssociatedObject.SelectedIndex = selectedItemIndex;
                        }
                    }
                }
            }
        }

        private void AssociatedObject_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled means ordinary handlers on the list and its items
            // never receive the right-button press, so it cannot select the item under the
            // pointer.
            e.Handled = true;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseRightButtonDown -= AssociatedObject_PreviewMouseRightButtonDown;
            AssociatedObject.KeyUp -= AssociatedObject_KeyUp;

            base.OnDetaching();
        }
    }
}
