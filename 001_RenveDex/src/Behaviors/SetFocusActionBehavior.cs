/*
 * Attached bool property RequiresFocus that focuses a control and puts its caret at the end when
 * the value becomes true; setting it to false does nothing. The callback runs only on a change, so
 * the value has to go back to false before another true can refocus the same control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Control = System.Windows.Controls.Control;

namespace RenveDex.Behaviors
{
    public class SetFocusActionBehavior
    {
        public static readonly DependencyProperty RequiresFocusProperty =
            DependencyProperty.RegisterAttached(
                "RequiresFocus",
                typeof(bool),
                typeof(SetFocusActionBehavior),
                new PropertyMetadata(false, RequiresFocusChanged));

        public static bool GetRequiresFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(RequiresFocusProperty);
        }

        public static void SetRequiresFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(RequiresFocusProperty, value);
        }

        private static void RequiresFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // The cast throws if the property is set to true on an element that is not a
                // Control.
                var control = (Control)d;
                control.Focus();
                PutCursorAtMessageEnd(control);
            }
        }

        private static void PutCursorAtMessageEnd(Control control)
        {
            if (control != null)
            {
                if (control is TextBox)
                {
                    var textBox = control as TextBox;
                    // An empty text box keeps its existing selection.
                    if (!String.IsNullOrEmpty(textBox.Text))
                    {
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                }
                else if (control is RichTextBox)
                {
                    var customRichTextBox = control as RichTextBox;
                    // The caret goes to Document.ContentEnd, the end of the flow document, not to
                    // the current caret's document end.
                    if (customRichTextBox.Document != null && customRichTextBox.Selection != null)
                    {
                        customRichTextBox.CaretPosition = customRichTextBox.Document.ContentEnd;
                    }
                }
            }
        }
    }
}
