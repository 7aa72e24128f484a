/*
 * Trigger action that focuses its target control and moves the caret to the end of its content.
 * For a TextBox this sets SelectionStart to the text length; for a RichTextBox it moves the caret
 * to the document end. With no target, the type checks fail and nothing happens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

using RenveDex.Controls;
using RenveDex.Helpers;

using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;

namespace RenveDex.Behaviors
{
    public class SetFocusAction : TargetedTriggerAction<Control>
    {
        protected override void Invoke(object parameter)
        {
            if (Target != null)
            {
                Target.Focus();
            }

            if (Target is TextBox)
            {
                var textBox = Target as TextBox;

                // An empty text box keeps its current caret.
                if (!String.IsNullOrEmpty(textBox.Text))
                {
                    textBox.SelectionStart = textBox.Text.Length;
                }
            }

            if (Target is RichTextBox)
            {
                var customRichTextBox = Target as RichTextBox;

                if (customRichTextBox.Document != null)
                {
                    customRichTextBox.CaretPosition = customRichTextBox.CaretPosition.DocumentEnd;
                }
            }
        }
    }
}
