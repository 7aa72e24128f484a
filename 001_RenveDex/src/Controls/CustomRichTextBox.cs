/*
 * Extends RichTextBox with its own clipboard handling and shortcut filtering. Class-wide command
 * bindings, registered once in the static constructor, make Paste accept either a single file from
 * the clipboard, stored in FilePath, or plain text inserted line by line. Copy rebuilds plain text
 * from the selected inlines, turning embedded UI elements into their Tag values. Instance input
 * bindings and key handlers swallow Ctrl+Shift chords and Ctrl+L, R, E and T, while Ctrl+Plus is
 * allowed to keep bubbling. Loading and unloading hand the box's FocusKey to TextboxHelper and
 * take it back, and attach and detach the preview key handler in pairs.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using MahApps.Metro.Controls;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace RenveDex.Controls
{
    public class CustomRichTextBox : RichTextBox
    {
        /// <summary>
        /// Attached string key passed to TextboxHelper while the box is loaded; registered in the
        /// static constructor with PasteFileTextBox as owner.
        /// </summary>
        private static readonly DependencyProperty FocusKeyProperty;

        /// <summary>
        /// Receives the path of a single file pasted from the clipboard; binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty;

        public CustomRichTextBox()
        {
            Loaded += CustomRichTextBox_Loaded;
            Unloaded += CustomRichTextBox_Unloaded;
        }

        private void CustomRichTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded mirrors Loaded, so a box that is unloaded and loaded again keeps one
            // PreviewKeyDown subscription instead of stacking handlers.
            if (!string.IsNullOrWhiteSpace(GetFocusKey(this)))
            {
                TextboxHelper.RemoveFocusKey(this);
                TextboxHelper.SetFocusKey(this, null);
            }
            PreviewKeyDown -= OnPreviewKeyDown;
        }

        private void CustomRichTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            string focusKey = GetFocusKey(this);

            if (!string.IsNullOrWhiteSpace(focusKey))
            {
                TextboxHelper.SetFocusKey(this, focusKey);
            }
            PreviewKeyDown += OnPreviewKeyDown;
        }

        public static string GetFocusKey(DependencyObject obj)
        {
            return (string)obj.GetValue(FocusKeyProperty);
        }

        public static void SetFocusKey(DependencyObject obj, string value)
        {
            obj.SetValue(FocusKeyProperty, value);
        }

        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        static CustomRichTextBox()
        {
            FocusKeyProperty = DependencyProperty.RegisterAttached("FocusKey", typeof(string), typeof(PasteFileTextBox));

            FilePathProperty = DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(CustomRichTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            // This overrides the default on the Timeline base type itself. Every animation in the
            // application without its own DesiredFrameRate then runs at 10 frames per second, not
            // only those in this box.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 10 });
            // Class bindings apply to every instance, and the can-execute handlers decide when
            // Copy and Paste are offered.
            CommandManager.RegisterClassCommandBinding(typeof(CustomRichTextBox), new CommandBinding(ApplicationCommands.Copy, OnCopy, OnCanExecuteCopy));
            CommandManager.RegisterClassCommandBinding(typeof(CustomRichTextBox), new CommandBinding(ApplicationCommands.Paste, OnPaste, OnCanExecutePaste));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Binding these chords to NotACommand makes them do nothing here instead of running
            // the RichTextBox's built-in editing shortcuts.
            KeyBinding ctrlLBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.L, ModifierKeys.Control);
            KeyBinding ctrlRBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.R, ModifierKeys.Control);
            KeyBinding ctrlEBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.E, ModifierKeys.Control);
            KeyBinding ctrlTBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.T, ModifierKeys.Control);

            InputBindings.Add(ctrlLBinding);
            InputBindings.Add(ctrlRBinding);
            InputBindings.Add(ctrlEBinding);
            InputBindings.Add(ctrlTBinding);

            // Passing true makes HandleHandledKeyDown run even after KeyDown was already marked
            // handled by the box's own processing.
            this.AddHandler(UIElement.KeyDownEvent, new RoutedEventHandler(HandleHandledKeyDown), true);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed while Ctrl and Shift are both held is swallowed before the box sees
            // it, blocking every Ctrl+Shift shortcut here.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
            }
        }

        private void HandleHandledKeyDown(object sender, RoutedEventArgs e)
        {
            KeyEventArgs keyEvent = e as KeyEventArgs;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (keyEvent.Key == Key.OemPlus)
                {
                    // The box's own key handling marks Ctrl+Plus handled; clearing Handled lets
                    // the event keep bubbling to ancestors.
                    keyEvent.Handled = false;
                }
            }
        }

        private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
        {
            CustomRichTextBox textBox = (CustomRichTextBox)target;
            // Paste is offered whenever the box is editable, even when the clipboard holds nothing
            // usable.
            args.CanExecute = !textBox.IsReadOnly;
        }

        private static void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            // Any exception during the paste, for instance from clipboard access, ends it
            // silently: text inserted so far stays and the command is not marked handled.
            try
            {
                CustomRichTextBox richTextBox = (CustomRichTextBox)sender;

                // A single copied file becomes FilePath instead of inserted text. The paste is
                // marked handled even when the path no longer exists, so nothing is inserted then,
                // while several files fall through to the text path.
                if (Clipboard.ContainsFileDropList() && Clipboard.GetFileDropList().Count == 1)
                {
                    string file = Clipboard.GetFileDropList()[0];
                    if (File.Exists(file))
                    {
                        richTextBox.FilePath = file;
                    }
                    e.Handled = true;
                    return;
                }

                // The separator \r\n is listed first so it is matched before a bare \n:
                // "a\r\nb\nc" splits into a, b and c with no stray \r, and a lone \r stays as
                // text. Split always returns at least one element, so an empty clipboard still
                // runs the block with one empty line.
                string[] lines = Clipboard.GetText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (lines.Any())
                {
                    // The first line replaces the current selection, then the selection collapses
                    // to its end so later lines follow it.
                    richTextBox.Selection.Text = lines.First();
                    richTextBox.Selection.Select(richTextBox.Selection.End, richTextBox.Selection.End);

                    foreach (string line in lines.Skip(1))
                    {
                        // Each further line goes after a LineBreak in the same paragraph rather
                        // than in a new paragraph, and all pasted text is plain, without source
                        // formatting.
                        TextPointer tp = richTextBox.CaretPosition.InsertLineBreak();
                        richTextBox.Selection.Select(tp, tp);
                        richTextBox.Selection.Text = line;
                        richTextBox.Selection.Select(richTextBox.Selection.End, richTextBox.Selection.End);
                    }
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        private static void OnCanExecuteCopy(object target, CanExecuteRoutedEventArgs args)
        {
            CustomRichTextBox textBox = (CustomRichTextBox)target;
            // Copy needs an enabled box and a non-empty selection; read-only boxes can still copy.
            args.CanExecute = textBox.IsEnabled && !textBox.Selection.IsEmpty;
        }

        private static void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            CustomRichTextBox richTextBox = (CustomRichTextBox)sender;

            // Copies the rebuilt plain text, so embedded UI elements contribute their Tag values.
            SystemHelper.CopyToClipboard(GetInlineText(richTextBox));

            e.Handled = true;
        }

        /// <summary>
        /// Walks sibling inlines from the selection start toward its end. It appends part of a run
        /// that holds an end, the whole text of runs and hyperlinks in between, the Tag of each
        /// InlineUIContainer's child and a newline per LineBreak. Only siblings reached through
        /// NextInline are visited, so text is collected within the inline list that holds the
        /// start.
        /// </summary>
        private static string GetInlineText(RichTextBox richTextBox)
        {
            Inline inline;
            StringBuilder stringBuilder = new StringBuilder();
            TextPointer textPointer = richTextBox.Selection.Start;
            // A start sitting directly in a paragraph, between elements, begins with the inline
            // after it; otherwise the start lies inside an inline.
            if (textPointer.Parent is Paragraph paragraph)
            {
                inline = textPointer.GetAdjacentElement(LogicalDirection.Forward) as Inline;
            }
            else
            {
                inline = (Inline)textPointer.Parent;
                // If the start is in a hyperlink's run and the selection ends in that same run,
                // the range is returned at once. Otherwise the rest of that run is taken and the
                // walk resumes after the whole hyperlink, skipping any later runs inside it.
                if (inline.Parent is Hyperlink parentHyperlink)
                {
                    if (richTextBox.Selection.End.Parent.Equals(inline))
                    {
                        return new TextRange(textPointer, richTextBox.Selection.End).Text;
                    }
                    stringBuilder.Append(textPointer.GetTextInRun(LogicalDirection.Forward));
                    inline = parentHyperlink.NextInline;
                    if (inline != null)
                    {
                        textPointer = inline.ContentStart;
                    }
                }
            }

            while (inline != null)
            {
                // textPointer holds the exact start only for the first inline; it is reset to null
                // after each step so later inlines start at their ContentStart.
                textPointer = textPointer ?? inline.ContentStart;
                if (inline is Run run)
                {
                    // The end check comes first, so a run holding both ends contributes only the
                    // range between them and stops the walk.
                    if (richTextBox.Selection.End.Parent.Equals(inline))
                    {
                        stringBuilder.Append(new TextRange(textPointer, richTextBox.Selection.End).Text);
                        break;
                    }
                    else if (richTextBox.Selection.Start.Parent.Equals(inline))
                    {
                        stringBuilder.Append(textPointer.GetTextInRun(LogicalDirection.Forward));
                    }
                    else
                    {
                        stringBuilder.Append(run.Text);
                    }
                }
                else if (inline is Hyperlink hyperlink)
                {
                    // A hyperlink with the selection end inside one of its runs contributes text
                    // up to the end and stops the walk; otherwise its full text is appended.
                    if (richTextBox.Selection.End.Parent is Run)
                    {
                        if (richTextBox.Selection.End.Parent as Inline is Inline selectionEndParentInline &&
                            selectionEndParentInline.Parent.Equals(inline))
                        {
                            stringBuilder.Append(new TextRange(textPointer, richTextBox.Selection.End).Text);
                            break;
                        }
                    }
                    stringBuilder.Append(new TextRange(hyperlink.ContentStart, hyperlink.ContentEnd).Text);
                }
                else if (inline is InlineUIContainer inlineUIContainer)
                {
                    // Embedded elements have no text, so the child's Tag stands in for it; a null
                    // Tag adds nothing.
                    stringBuilder.Append(((FrameworkElement)inlineUIContainer.Child).Tag);
                    if (richTextBox.Selection.End.Parent.Equals(inlineUIContainer))
                    {
                        break;
                    }
                }
                else if (inline is LineBreak)
                {
                    // Environment.NewLine is \r\n on Windows.
                    stringBuilder.Append(Environment.NewLine);
                    if (richTextBox.Selection.End.Parent.Equals(inline))
                    {
                        break;
                    }
                }
                inline = inline.NextInline;
                textPointer = null;
            }
            return stringBuilder.ToString();
        }

        public TextRange GetWholeTextRange()
        {
            return new TextRange(Document.ContentStart, Document.ContentEnd);
        }

        public void Clear()
        {
            // Removes every block, leaving an empty document; FilePath is untouched.
            Document.Blocks.Clear();
        }

        public string Content
        {
            // Serializes the whole document as XAML. The setter parses such a string back and
            // replaces Document, and it throws if the string is not valid XAML or its root is not
            // a FlowDocument.
            get { return XamlWriter.Save(Document); }
            set { Document = (FlowDocument)XamlReader.Parse(value); }
        }
    }
}
