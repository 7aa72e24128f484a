/*
 * Attaches to a CustomRichTextBox chat input and runs message composition. It enables the send
 * button when the box holds text or an attached file. It opens and filters a mention popup when an
 * '@' sits before the caret, and replaces the typed '@query' with a bold inline TextBlock that
 * carries a ChatRoomMention. On send it flattens the first paragraph into plain text plus mention
 * offsets and hands them to SendCommand. The buttons, list view and attachment control arrive as
 * dependency properties and must be set before OnAttached subscribes to their events. ContentBlock
 * binds two-way, so the view model can restore a draft paragraph and receives the current one on
 * focus loss and on send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.IO;

using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Properties;

using Action = System.Action;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace RenveDex.Behaviors
{
    public class RoomMessageTextInputBehavior : Behavior<CustomRichTextBox>
    {
        /// <summary>
        /// These properties hold the parts of the surrounding view the behavior wires up, plus the
        /// state it shares with bindings; only ContentBlock and ControlInVM bind two-way by
        /// default.
        /// </summary>
        public static readonly DependencyProperty ShowMentionPopupProperty = DependencyProperty.Register("ShowMentionPopup", typeof(bool), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty ContactsProperty = DependencyProperty.Register("Contacts", typeof(ObservableCollection<Contact>), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty MentionListViewProperty = DependencyProperty.Register("MentionListView", typeof(ListView), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty MentionButtonProperty = DependencyProperty.Register("MentionButton", typeof(Button), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty SendButtonProperty = DependencyProperty.Register("SendButton", typeof(Button), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty AttachmentControlProperty = DependencyProperty.Register("AttachmentControl", typeof(FileUploadControl), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty SendCommandProperty = DependencyProperty.Register("SendCommand", typeof(ICommand), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty ContentBlockProperty = DependencyProperty.Register("ContentBlock", typeof(Paragraph), typeof(RoomMessageTextInputBehavior), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnContentBlockChanged));
        public static readonly DependencyProperty IsEmptyProperty = DependencyProperty.Register("IsEmpty", typeof(bool), typeof(RoomMessageTextInputBehavior));
        public static readonly DependencyProperty ControlInVMProperty = DependencyProperty.Register("ControlInVM", typeof(CustomRichTextBox), typeof(RoomMessageTextInputBehavior), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// While true, OnChatInputChanged returns at once; AddMentionContactToInputBox sets it
        /// around its document edits and clears it in a finally block.
        /// </summary>
        private bool ignoreTextChangedEvent = false;
        public bool ShowMentionPopup
        {
            get { return (bool)GetValue(ShowMentionPopupProperty); }
            set
            {
                // Opening the popup first scrolls the mention list to the top and selects index 0,
                // so each opening starts from the first filtered item.
                if (value)
                    SetMentionListScrollToHome();

                SetValue(ShowMentionPopupProperty, value);
            }
        }
        public ObservableCollection<Contact> Contacts
        {
            get { return (ObservableCollection<Contact>)GetValue(ContactsProperty); }
            set { SetValue(ContactsProperty, value); }
        }
        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }
        public ListView MentionListView
        {
            get { return (ListView)GetValue(MentionListViewProperty); }
            set { SetValue(MentionListViewProperty, value); }
        }
        public Button MentionButton
        {
            get { return (Button)GetValue(MentionButtonProperty); }
            set { SetValue(MentionButtonProperty, value); }
        }
        public Button SendButton
        {
            get { return (Button)GetValue(SendButtonProperty); }
            set { SetValue(SendButtonProperty, value); }
        }
        public ICommand SendCommand
        {
            get { return (ICommand)GetValue(SendCommandProperty); }
            set { SetValue(SendCommandProperty, value); }
        }
        public FileUploadControl AttachmentControl
        {
            get { return (FileUploadControl)GetValue(AttachmentControlProperty); }
            set { SetValue(AttachmentControlProperty, value); }
        }
        public Paragraph ContentBlock
        {
            get { return (Paragraph)GetValue(ContentBlockProperty); }
            set { SetValue(ContentBlockProperty, value); }
        }
        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            set { SetValue(IsEmptyProperty, value); }
        }

        /// <summary>
        /// Replaces the whole input document with the new paragraph and puts the caret after it; a
        /// null value leaves the box cleared. ChatInputBox is the AssociatedObject, so this needs
        /// the behavior to be attached when the value changes.
        /// </summary>
        private static void OnContentBlockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = ((RoomMessageTextInputBehavior)d).ChatInputBox;
            var paragraph = e.NewValue as Paragraph;

            control.Clear();

            if (paragraph != null)
            {
                control.Document.Blocks.Add(paragraph);
                control.CaretPosition = control.CaretPosition.DocumentEnd;
            }
        }

        public CustomRichTextBox ControlInVM
        {
            get { return (CustomRichTextBox)GetValue(ControlInVMProperty); }
            set { SetValue(ControlInVMProperty, value); }
        }

        /// <summary>
        /// The rich text box the behavior is attached to; it is null until the behavior is
        /// attached.
        /// </summary>
        private CustomRichTextBox ChatInputBox
        {
            get { return AssociatedObject; }
        }

        /// <summary>
        /// MentionButton, SendButton, AttachmentControl and MentionListView must already be set
        /// here, because their events are hooked directly. PreviewDragOver shares the drag-enter
        /// handler, so the drop effect is checked again on every move.
        /// </summary>
        protected override void OnAttached()
        {
            ChatInputBox.TextChanged += OnChatInputChanged;
            ChatInputBox.PreviewKeyDown += OnChatInputKeyDown;
            ChatInputBox.PreviewKeyUp += OnChatInputKeyUp;
            ChatInputBox.PreviewDragEnter += OnPreviewDragEnter;
            ChatInputBox.PreviewDragOver += OnPreviewDragEnter;
            ChatInputBox.PreviewDrop += OnPreviewDrop;
            ChatInputBox.Loaded += OnChatInputLoaded;

            MentionButton.Click += OnMentionButtonClicked;
            SendButton.Click += OnSendButtonClicked;

            AttachmentControl.FilePathChanged += OnFilePathChanged;

            MentionListView.MouseDoubleClick += OnMentionPopupClicked;
            MentionListView.KeyDown += OnMentionPopupKeyDown;

            ChatInputBox.LostFocus += ChatInputBox_LostFocus;

            // Starts from an empty document, so the first typed text or restored ContentBlock
            // becomes the first block, which is the only one that send and focus loss read.
            ChatInputBox.Document.Blocks.Clear();

            base.OnAttached();
        }

        /// <summary>
        /// Copies the first paragraph out to the two-way ContentBlock, so the view model keeps the
        /// draft when focus leaves; anything other than a Paragraph in that slot is stored as null.
        /// </summary>
        private void ChatInputBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var richTextBox = sender as CustomRichTextBox;

            if (richTextBox == null || richTextBox.Document == null)
                return;

            ContentBlock = richTextBox.Document.Blocks.FirstBlock as Paragraph;
        }

        /// <summary>
        /// Hands the attached box to the view model through the two-way ControlInVM binding once it
        /// has loaded.
        /// </summary>
        private void OnChatInputLoaded(object sender, RoutedEventArgs e)
        {
            ControlInVM = ChatInputBox;
        }

        /// <summary>
        /// A selected file alone is enough to allow sending; once the path is cleared, sending
        /// again depends on whether the text is empty. Focus returns to the input box either way.
        /// </summary>
        private void OnFilePathChanged(object sender, RoutedEventArgs e)
        {
            var fileUploadControl = e.OriginalSource as FileUploadControl;

            if (!String.IsNullOrEmpty(fileUploadControl.FilePath))
            {
                SendButton.IsEnabled = true;
            }
            else
            {
                SendButton.IsEnabled = !IsEmpty;
            }

            ChatInputBox.Focus();
        }

        /// <summary>
        /// Runs after each edit to recompute IsEmpty, the send button state and the mention popup.
        /// It is skipped while a mention is being inserted.
        /// </summary>
        private void OnChatInputChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreTextChangedEvent || ChatInputBox.Document == null)
                return;

            var hasText = false;
            var docBlocks = ChatInputBox.Document.Blocks;
            var firstBlock = docBlocks.FirstBlock as Paragraph;
            var textRange = ChatInputBox.GetWholeTextRange();

            // Whitespace-only text does not count, but a mention container in the first paragraph
            // counts even with no other text; a box holding only a mention TextBlock gives hasText
            // true.
            if (docBlocks.Any())
            {
                hasText = (textRange != null && !string.IsNullOrWhiteSpace(textRange.Text)
                        || firstBlock != null && firstBlock.Inlines.Any(inline => inline is InlineUIContainer));
            }

            SendButton.IsEnabled = hasText || !String.IsNullOrEmpty(AttachmentControl.FilePath);

            // With no real text, Tag records whether the whitespace starts with a space or the
            // first paragraph has a line break; otherwise Tag simply mirrors hasText.
            if (!hasText && docBlocks.Any())
            {
                SendButton.Tag = textRange != null && textRange.Text.StartsWith(" ")
                             || firstBlock != null && firstBlock.Inlines.Any(inline => inline is LineBreak);
            }
            else
            {
                SendButton.Tag = hasText;
            }

            IsEmpty = !hasText;

            // FilterText is the text from just after the '@' found before the caret up to the
            // caret; typing "@jo" gives "jo".
            var startPos = ChatInputBox.CaretPosition;
            var atMarkPos = SearchForAtMark(startPos);

            if (atMarkPos != null)
            {
                FilterText = new TextRange(atMarkPos.GetPositionAtOffset(1), startPos).Text;

                if (MentionListView.Items != null)
                {
                    // The popup stays open for any prefix of the all or present resource strings,
                    // even if the filtered list is empty; otherwise it shows only while the list
                    // has items. An empty FilterText is a prefix of both, so a bare '@' opens it.
                    if (Resources.RoomMessageTextInputBehavior_OnChatInputChanged_all_.StartsWith(FilterText, StringComparison.OrdinalIgnoreCase)
                        || Resources.RoomMessageTextInputBehavior_OnChatInputChanged_present_.StartsWith(FilterText, StringComparison.OrdinalIgnoreCase))
                    {
                        ShowMentionPopup = true;
                    }
                    else
                    {
                        ShowMentionPopup = MentionListView.Items.Count > 0;
                    }
                }
            }
            else
            {
                ShowMentionPopup = false;
            }
        }

        /// <summary>
        /// Takes only the first dropped path and gives it to the input box's FilePath; the drag
        /// handlers set no drop effect for several files or for a path that does not exist.
        /// </summary>
        private void OnPreviewDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] _Files = (string[])e.Data.GetData(DataFormats.FileDrop);

                AssociatedObject.FilePath = _Files[0];
                AssociatedObject.Focus();
            }
        }

        /// <summary>
        /// A drag is accepted only for a single existing file or for text; anything else gets no
        /// drop effect. Setting Handled stops later handlers of this routed event from changing
        /// that effect.
        /// </summary>
        private void OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] _Files = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (_Files.Length > 1 || !File.Exists(_Files[0]))
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// While the popup is open, Up, Down, Tab, Enter and Escape act on the mention list and are
        /// consumed; other keys return unhandled so they still type into the box.
        /// </summary>
        private void OnChatInputKeyDown(object sender, KeyEventArgs e)
        {
            if (ShowMentionPopup)
            {
                int index = MentionListView.SelectedIndex;
                switch (e.Key)
                {
                    case Key.Up:
                        {
                            // Up picks the item just before the selection: with index 3,
                            // Take(3).Reverse().FirstOrDefault() returns item 2; at index 0 it
                            // returns null, so the selection stays put.
                            var mentionContact = MentionListView.Items.Cast<ChatRoomMention>().Take(index).Reverse().FirstOrDefault();

                            if (mentionContact != null)
                            {
                                MentionListView.SelectedItem = mentionContact;
                                MentionListView.ScrollIntoView(mentionContact);
                            }
                        }
                        break;

                    case Key.Down:
                        {
                            // Down picks the item after the selection; Skip past the end yields
                            // null, so the last item stays selected. With no selection, index -1
                            // gives Skip(0), which picks the first item.
                            var mentionContact = MentionListView.Items.Cast<ChatRoomMention>().Skip(index + 1).FirstOrDefault();

                            if (mentionContact != null)
                            {
                                MentionListView.SelectedItem = mentionContact;
                                MentionListView.ScrollIntoView(mentionContact);
                            }
                        }
                        break;

                    case Key.Tab:
                    case Key.Enter:
                        AddMentionContactToInputBox();
                        break;

                    case Key.Escape:
                        ShowMentionPopup = false;
                        break;

                    default:
                        return;
                }

                e.Handled = true;
                return;
            }

            // Ctrl+Enter inserts a line break and moves the caret to the start of the new line
            // instead of sending.
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ChatInputBox.CaretPosition.InsertLineBreak();

                EditingCommands.MoveDownByLine.Execute(null, ChatInputBox);
                EditingCommands.MoveToLineStart.Execute(null, ChatInputBox);

                e.Handled = true;
                return;
            }

            // Any other Enter except Shift+Enter sends when the button is enabled and is consumed
            // either way, so it never adds a newline. Shift+Enter falls through to the rich text
            // box.
            if (e.Key == Key.Return && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                if (SendButton.IsEnabled)
                    OnSendButtonClicked(null, null);

                e.Handled = true;
            }
        }

        /// <summary>
        /// On Space release with the popup open, the text from the '@' to the caret is lower-cased
        /// and compared with the all and present keywords. The selected mention is committed only
        /// when its profile is the matching all or present entry.
        /// </summary>
        private void OnChatInputKeyUp(object sender, KeyEventArgs e)
        {
            if (ShowMentionPopup)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        {
                            var atMarkPos = SearchForAtMark(ChatInputBox.CaretPosition);

                            if (atMarkPos != null)
                            {
                                TextRange _textRange = new TextRange(atMarkPos, ChatInputBox.CaretPosition);
                                string _userInput = _textRange.Text == null ? string.Empty : _textRange.Text.ToLower();

                                ChatRoomMention mentionedContact = MentionListView.SelectedItem as ChatRoomMention;

                                if (mentionedContact != null && mentionedContact.Profile != null)
                                {
                                    var isMatch = _userInput.Equals(Resources.RoomMessageTextInputBehavior_OnChatInputKeyUp__all_) && mentionedContact.Profile.IsAllProfiles;

                                    if (!isMatch)
                                        isMatch = _userInput.Equals(Resources.RoomMessageTextInputBehavior_OnChatInputKeyUp__present_) && mentionedContact.Profile.IsAllPresents;

                                    if (isMatch)
                                        AddMentionContactToInputBox(mentionedContact);
                                }
                            }
                        }
                        break;

                    default:
                        return;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Toggles the popup; opening goes through ShowMentionListPopup, which inserts an '@' at
        /// the caret so the filter logic has something to match.
        /// </summary>
        private void OnMentionButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!ShowMentionPopup)
            {
                ShowMentionListPopup();
            }
            else
            {
                ShowMentionPopup = false;
            }

            ChatInputBox.Focus();
        }

        /// <summary>
        /// Flattens the first paragraph to plain text. Runs append their text, each mention
        /// TextBlock appends its display text and gets its Offset and Length in that string, and
        /// LineBreaks append '\n'. For example, Run "hi ", a mention shown as "Ann Lee", then Run "
        /// ok" give "hi Ann Lee ok", with Offset 3 and Length 7.
        /// </summary>
        private void OnSendButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!SendButton.IsEnabled)
                return;

            var result = new StringBuilder();
            var block = ChatInputBox.Document == null ? null : ChatInputBox.Document.Blocks.FirstBlock as Paragraph;
            var mentions = new List<ChatRoomMention>();

            if (block != null)
            {
                foreach (var inline in block.Inlines)
                {
                    var run = inline as Run;

                    if (run != null)
                    {
                        result.Append(run.Text);
                        continue;
                    }

                    var container = inline as InlineUIContainer;

                    if (container != null)
                    {
                        var textBlock = container.Child as TextBlock;

                        // A container without a TextBlock or text ends the whole send, not just
                        // this inline.
                        if (textBlock == null || textBlock.Text == null)
                            return;
                        // A TextBlock whose DataContext is not a ChatRoomMention adds neither text
                        // nor a mention.
                        ChatRoomMention chatRoomMention = textBlock.DataContext as ChatRoomMention;
                        if (chatRoomMention != null)
                        {
                            chatRoomMention.Offset = result.Length;
                            chatRoomMention.Length = textBlock.Text.Length;

                            mentions.Add(chatRoomMention);
                            result.Append(textBlock.Text);
                        }
                        continue;
                    }

                    if (inline is LineBreak)
                    {
                        result.Append('\n');
                        continue;
                    }
                }
            }

            // The sent paragraph is stored in ContentBlock before SendCommand runs, and the same
            // paragraph goes into the event.
            ContentBlock = block;

            SendCommand.Execute(new SendChatRoomMessageEvent
            {
                Content = result.ToString(),
                ChatRoomMentions = mentions,
                Paragraph = block
            });
        }

        /// <summary>
        /// Resolves the ListBoxItem that contains the clicked element; a click that is not inside
        /// an item yields null and inserts nothing.
        /// </summary>
        private void OnMentionPopupClicked(object sender, RoutedEventArgs e)
        {
            var listViewItem = ItemsControl.ContainerFromElement((ListView)sender, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (listViewItem != null)
            {
                AddMentionContactToInputBox();
            }
        }

        /// <summary>
        /// Enter pressed inside the list inserts the selected mention, the same as a double click.
        /// </summary>
        private void OnMentionPopupKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnMentionPopupClicked(sender, e);
                e.Handled = true;
            }
        }

        protected override void OnDetaching()
        {
            ChatInputBox.TextChanged -= OnChatInputChanged;
            ChatInputBox.PreviewKeyDown -= OnChatInputKeyDown;
            ChatInputBox.PreviewKeyUp -= OnChatInputKeyUp;
            ChatInputBox.PreviewDragEnter -= OnPreviewDragEnter;
            ChatInputBox.PreviewDragOver -= OnPreviewDragEnter;
            ChatInputBox.PreviewDrop -= OnPreviewDrop;
            ChatInputBox.Loaded -= OnChatInputLoaded;

            MentionButton.Click -= OnMentionButtonClicked;
            SendButton.Click -= OnSendButtonClicked;

            AttachmentControl.FilePathChanged -= OnFilePathChanged;

            MentionListView.KeyDown -= OnMentionPopupKeyDown;

            ChatInputBox.LostFocus -= ChatInputBox_LostFocus;
            base.OnDetaching();
        }

        private void SetMentionListScrollToHome()
        {
            ScrollViewer scrollViewer = VisualHelper.FindChildOfType<ScrollViewer>(MentionListView);

            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHome();
            }

            MentionListView.SelectedIndex = 0;
        }

        /// <summary>
        /// Deletes any selected text, then inserts an '@' at the caret. A space goes before it when
        /// the caret follows a non-space character in a run or paragraph, so SearchForAtMark can
        /// find it as " @".
        /// </summary>
        private void ShowMentionListPopup()
        {
            ChatInputBox.Selection.Text = string.Empty;

            var position = ChatInputBox.Selection.Start;
            bool shouldInsertSpace = !position.IsAtLineStartPosition
                                && (position.Parent is Run || position.Parent is Paragraph)
                                && !position.GetTextInRun(LogicalDirection.Backward).EndsWith(" ");

            position.InsertTextInRun(shouldInsertSpace ? " @" : "@");

            ShowMentionPopup = true;
        }

        /// <summary>
        /// Walks backward from startPos to the '@' that starts the current mention query and
        /// returns a pointer just before it, or null. It looks for " @" in the run text before the
        /// pointer. If none is there, it recurses into the preceding Run and carries the text
        /// already passed in existing. A run that itself begins with '@' matches at offset 0.
        /// </summary>
        private static TextPointer SearchForAtMark(TextPointer startPos, string existing = "")
        {
            var textInRun = startPos.GetTextInRun(LogicalDirection.Backward);

            // Text before the pointer ends with a space, and the text already passed begins with
            // '@', so the match is the start of the inline after this one.
            if (textInRun.EndsWith(" ") && existing.StartsWith("@"))
            {
                return ((Inline)startPos.Parent).NextInline.ContentStart;
            }

            var index = textInRun.LastIndexOf(" @");

            if (index == -1)
            {
                var inline = startPos.Parent as Inline;

                if (inline == null && startPos.Paragraph != null)
                    inline = startPos.Paragraph.Inlines.LastInline;

                // A line break before later text that begins with '@' likewise makes the next
                // inline's start the match.
                if (inline is LineBreak && existing.StartsWith("@"))
                {
                    return ((Inline)startPos.Parent).NextInline.ContentStart;
                }

                if (inline is Run && inline.PreviousInline != null)
                {
                    return SearchForAtMark(inline.PreviousInline.ContentEnd, textInRun + existing);
                }

                if (textInRun.StartsWith("@"))
                {
                    index = 0;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                index = index + 1;
            }

            // Moves back to the '@'. With run text "hi @jo", " @" is found at 2 and index becomes
            // 3, so the offset is -(6 - 3) = -3, just before the '@'.
            return startPos.GetPositionAtOffset(-(textInRun.Length - index));
        }

        private void AddMentionContactToInputBox(ChatRoomMention c = null)
        {
            ChatRoomMention mention = null;

            if (c != null)
            {
                mention = c;
            }
            else
            {
                var contact = MentionListView.SelectedItem as ChatRoomMention;

                if (contact != null)
                {
                    mention = new ChatRoomMention
                    {
                        Profile = contact.Profile,
                        Replacement = contact.Replacement,
                        Length = contact.Length
                    };
                }
            }

            if (mention != null)
            {
                // Keeps OnChatInputChanged from running on the intermediate document states, which
                // would otherwise refilter or reopen the popup.
                ignoreTextChangedEvent = true;

                try
                {
                    var profile = mention.Profile;
                    var endPos = ChatInputBox.Selection.Start;
                    var startPosition = SearchForAtMark(endPos);

                    if (startPosition != null)
                    {
                        // Clears any current selection first, then selects from the '@' to the old
                        // caret and deletes it, so the container goes where the query was.
                        ChatInputBox.Selection.Text = String.Empty;
                        ChatInputBox.Selection.Select(startPosition, endPos);
                        ChatInputBox.Selection.Text = String.Empty;

                        var mentionContainer = new InlineUIContainer(new TextBlock() { DataContext = mention, Tag = profile, Text = profile.FullName, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap }, ChatInputBox.Selection.Start);
                        var selectedTextRange = new Run(" ", mentionContainer.ContentEnd);

                        ChatInputBox.CaretPosition = selectedTextRange.ContentEnd;
                    }
                }
                finally
                {
                    ignoreTextChangedEvent = false;
                }
            }

            // The popup closes and focus returns when nothing was chosen or the chosen profile is
            // registered; for an unregistered profile the popup stays open.
            if (mention == null || mention.Profile.IsRegistered)
            {
                ChatInputBox.Focus();
                ShowMentionPopup = false;
            }
        }
    }
}
