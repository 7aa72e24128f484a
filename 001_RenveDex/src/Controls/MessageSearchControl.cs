/*
 * Runs a templated WPF search box that offers live suggestions while the user types a message
 * search. Each text change reloads the suggestion sources (recent searches stored as JSON in app
 * settings, cached contacts and rooms, and the two modifier prefixes), then DoFilter narrows them
 * by prefix into one CompositeCollection shown in a popup ListView. Picking a suggestion either
 * rewrites the shared paragraph `par` or turns a modifier match into an underlined TextBlock chip
 * tagged with a MatchedItem. Enter or the search button sends a MessageSearchEvent through
 * EventManager and records the query as a recent search. The ignoreFlag and ignoreTextChangedEvent
 * fields stop programmatic document rebuilds from being handled as typing, and OnApplyTemplate
 * must run before any handler because it fetches every part.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RenveDex.Chat;
using RenveDex.Events;
using RenveDex.Models;
using RenveDex.Helpers;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Models.Repositories;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using RenveDex.Properties;

namespace RenveDex.Controls
{
    /// <summary>
    /// The control template must supply parts with these names; OnApplyTemplate reads them by name,
    /// and the handlers below use the popup, list, text boxes and delete button without null
    /// checks.
    /// </summary>
    [TemplatePart(Name = PART_MessageSearchListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_MessageSearchPopup, Type = typeof(Popup))]
    [TemplatePart(Name = PART_MessageSearchTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_MatchedContentTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = M_DeleteButton, Type = typeof(Button))]
    [TemplatePart(Name = M_SearchButton, Type = typeof(Button))]
    public class MessageSearchControl : System.Windows.Controls.Control
    {
        #region Delay config

        /// <summary>
        /// Minimum number of seconds between remote reloads of contacts or rooms while their caches
        /// are empty. The test is TotalSeconds &gt; 4, so a retry 4.5 seconds after the last
        /// attempt reloads and one after 3 seconds does not.
        /// </summary>
        public const int DELAY_SECOND = 4;

        #endregion

        #region Part names

        private const string PART_MessageSearchPopup = "PART_MessageSearchPopup";
		private const string PART_MessageSearchListView = "PART_MessageSearchListView";
		private const string PART_MessageSearchTextBox = "PART_MessageSearchTextBox";
		private const string PART_MatchedContentTextBox = "PART_MatchedContentTextBox";
		/// <summary>
		/// These two button names lack the PART_ prefix, so the template has to use exactly these
		/// strings.
		/// </summary>
		private const string M_DeleteButton = "m_DeleteButton";
		private const string M_SearchButton = "m_SearchBtn";
        
        #endregion

        #region Constants

        /// <summary>
        /// Colour of the grey completion hint, parsed by BrushConverter each time a new hint
        /// TextBlock is created.
        /// </summary>
        private const string WATER_MARK_FOREGROUND = "#999999";
        /// <summary>
        /// Tag value that marks a TextBlock inline as the completion hint, as opposed to a chip
        /// whose Tag is a MatchedItem.
        /// </summary>
        private const string WATER_MARK_TAG = "water_mark";
        /// <summary>
        /// Cap on stored recent searches; AddRecentSearch drops the entry at index 49 when the list
        /// holds exactly this many before it inserts at the front.
        /// </summary>
        private const int MAX_RECENT_SEARCH_COUNT = 50;
        /// <summary>
        /// DoFilter compares lowercased input against these prefixes without lowering them, so the
        /// resource text only matches when it is lowercase. Suggestion names built from them are
        /// later cut by fixed lengths of five and three characters.
        /// </summary>
        private string ROOM_MODIFIER = RenveDex.Properties.Resources.MessageSearchControl_ROOM_MODIFIER;
        private string CONTACT_MODIFIER = RenveDex.Properties.Resources.MessageSearchControl_CONTACT_MODIFIER;
        /// <summary>
        /// Placeholder shown in the overlay content box while the input holds no plain text and no
        /// chips.
        /// </summary>
        private string SEARCH = RenveDex.Properties.Resources.MessageSearchControl_Search;
        #endregion

        #region Fields
		private ListView m_ListView;
        private Popup m_Popup;
        /// <summary>
        /// Input box; its first block is expected to be the shared paragraph `par`, and each inline
        /// container in it holds a TextBlock.
        /// </summary>
        private RichTextBox m_textBox;
		/// <summary>
		/// Overlay box showing the placeholder; it is emptied whenever the input has content.
		/// </summary>
		private TextBox m_contentTextBox;
        private Button m_DeleteButton;
		private Button m_SearchBtn;
        /// <summary>
        /// Raw input text captured at the last processed TextChanged, including any hint text;
        /// ChangeWaterMark uses it as the typed prefix.
        /// </summary>
        private string filterText = string.Empty;
        /// <summary>
        /// Recent searches currently offered; DoFilter replaces it with a filtered subset of at
        /// most five, and LoadRecentSearches restores it from settings.
        /// </summary>
        private ObservableCollection<RecentSearches> recentSearchList = new ObservableCollection<RecentSearches>();
		private ObservableCollection<Contact> contactList = new ObservableCollection<Contact>();
        /// <summary>
        /// Full contact set used for suggestions after the contact modifier prefix; rebuilt from
        /// the contact cache on each load.
        /// </summary>
        private ObservableCollection<ChatSearchAutoCompleteContact> fromContactList = new ObservableCollection<ChatSearchAutoCompleteContact>();
        /// <summary>
        /// Modifier-prefixed suggestions built by DoFilter; GetSearchSource clears it before each
        /// filter pass.
        /// </summary>
        private ObservableCollection<MatchedContact> matchedContactList = new ObservableCollection<MatchedContact>();
		private ObservableCollection<ChatRoom> roomList = new ObservableCollection<ChatRoom>();
        /// <summary>
        /// Full room set used for suggestions after the room modifier prefix; it shares the cached
        /// ChatRoom objects.
        /// </summary>
        private ObservableCollection<ChatRoom> inRoomList = new ObservableCollection<ChatRoom>();
        private ObservableCollection<MatchedRoom> matchedRoomList = new ObservableCollection<MatchedRoom>();
		private ObservableCollection<Modifier> modifierList = new ObservableCollection<Modifier>();
		/// <summary>
		/// Item source of the popup list. DoFilter clears and refills it, so the display order is
		/// recent searches, matched contacts, matched rooms, contacts, rooms and then modifiers.
		/// </summary>
		private CompositeCollection searchSourceCollection = new CompositeCollection();
        /// <summary>
        /// One Paragraph reused for every rebuild: callers clear the document blocks and its
        /// inlines, refill it, then add it back to the document.
        /// </summary>
        private Paragraph par = new Paragraph();
        /// <summary>
        /// Held true for a whole block of programmatic edits; TextChanged returns early for as long
        /// as it stays set.
        /// </summary>
        private bool ignoreTextChangedEvent;
        /// <summary>
        /// Set by DoFilter when the contact prefix produced a suggestion, which suppresses
        /// room-prefix suggestions in the same pass; the room block resets it.
        /// </summary>
        private bool hasMatchedContact;
        /// <summary>
        /// One-shot skip: the next TextChanged call clears it and returns without filtering. It is
        /// set before each programmatic rebuild of the document.
        /// </summary>
        private bool ignoreFlag;
        /// <summary>
        /// Chips currently in the input. TextChanged rebuilds it from the TextBlock tags, so
        /// deleting a chip in the editor drops it from this list.
        /// </summary>
        private List<MatchedItem> _matchedItemList = new List<MatchedItem>();
        private ObservableCollection<ChatRoom> chatSearchAutoCompleteRooms = new ObservableCollection<ChatRoom>();
        private ObservableCollection<ChatSearchAutoCompleteContact> chatSearchAutoCompleteContacts = new ObservableCollection<ChatSearchAutoCompleteContact>();
        /// <summary>
        /// Throttle timestamps for the remote loads; they start at construction time, so the first
        /// remote load can happen only after DELAY_SECOND has passed since then.
        /// </summary>
        private DateTime dateTimeContact = DateTime.Now;
        private DateTime dateTimeRoom = DateTime.Now;
        private ChatRoom inRoom;
        private Profile fromContact;
        #endregion

        #region Properties
        
        /// <summary>
        /// Registered without metadata, so the default value is false.
        /// </summary>
        public static readonly DependencyProperty IsSearchingProperty =
            DependencyProperty.Register("IsSearching", typeof(bool), typeof(MessageSearchControl));

        /// <summary>
        /// Returns a new DelegateCommand on every read; OnApplyTemplate reads it once for the
        /// delete button.
        /// </summary>
        public ICommand DeleteContentCommand
        {
            get
            {
                return new DelegateCommand(RemoveText);
            }
        }

        /// <summary>
        /// Empties the input but keeps `par` attached so later rebuilds find a paragraph as the
        /// first block. It also restores the placeholder, hides the delete button and forgets all
        /// chips; ignoreFlag makes the next TextChanged skip filtering.
        /// </summary>
        private void RemoveText()
        {
            ignoreFlag = true;
            m_textBox.Document.Blocks.Clear();
            par.Inlines.Clear();
            m_textBox.Document.Blocks.Add(par);
			m_contentTextBox.Text = SEARCH;
            m_DeleteButton.Visibility = Visibility.Hidden;
            _matchedItemList.Clear();
        }

        public bool IsSearching
		{
            get
            {
                return (bool)GetValue(IsSearchingProperty);
            }
            set
            {
                SetValue(IsSearchingProperty, value);
            }
        }
        #endregion
        
        #region Methods

        /// <summary>
        /// Fetches the template parts and wires the handlers; every other method assumes it has
        /// already run.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_Popup = GetTemplateChild(PART_MessageSearchPopup) as Popup;
            m_ListView = GetTemplateChild(PART_MessageSearchListView) as ListView;
            m_contentTextBox = GetTemplateChild(PART_MatchedContentTextBox) as TextBox;
            m_textBox = GetTemplateChild(PART_MessageSearchTextBox) as RichTextBox;
            m_DeleteButton = GetTemplateChild(M_DeleteButton) as Button;
			m_DeleteButton.Command = DeleteContentCommand;
            // A fixed wide page keeps the query on one line instead of wrapping it to the control
            // width.
            m_textBox.Document.PageWidth = 2048d;
            m_SearchBtn = GetTemplateChild(M_SearchButton) as Button;

			if (m_textBox != null)
			{
				// Bindings inside the template's input box resolve against this control.
				m_textBox.DataContext = this;
				m_textBox.GotFocus += m_textBox_GotFocus;
				m_textBox.LostFocus += m_textBox_LostFocus;
				m_textBox.TextChanged += m_textBox_TextChanged;
				m_textBox.PreviewKeyDown += m_textBox_PreviewKeyDown;
			}
			if(m_ListView != null)
			{
                // The handler runs on mouse-up, after the press has already updated the ListView
                // selection, so SelectedItem is the clicked entry by then.
                m_ListView.PreviewMouseUp += m_ListView_PreviewMouseDown;
                // Set once; DoFilter changes the collection's contents rather than replacing it,
                // so the binding stays valid.
                m_ListView.ItemsSource = searchSourceCollection;
                m_ListView.SelectionChanged += m_ListView_SelectionChanged;
			}
            if (m_SearchBtn != null)
            {
                m_SearchBtn.Click += m_SearchBtn_Click;
            }

        }
		
		/// <summary>
		/// Same outcome as pressing Enter while the popup is closed.
		/// </summary>
		void m_SearchBtn_Click(object sender, RoutedEventArgs e)
		{
            Search();
            e.Handled = true;
		}
		
        /// <summary>
        /// Shows the rest of the highlighted suggestion as grey hint text. Reset sets the selection
        /// to null, which ends here at once; ignoreTextChangedEvent wraps the hint edit because
        /// changing the document raises TextChanged.
        /// </summary>
        void m_ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (sender as ListView).SelectedItem;

            if (selectedItem == null)
            {
                return;
            }

            m_contentTextBox.Text = string.Empty;
            ignoreTextChangedEvent = true;
            var filterText = GetText(m_textBox);
            ChangeWaterMark(filterText, GetContent(selectedItem));
            ignoreTextChangedEvent = false;
        }

        /// <summary>
        /// Sets the hint only when the suggestion begins with the typed text, compared
        /// case-insensitively after trailing spaces are trimmed. For typed "ann " and content "Anna
        /// Lee" the three-character prefix is removed, giving the hint "a Lee". An existing hint
        /// TextBlock is reused; otherwise a new grey one is appended.
        /// </summary>
        private void ChangeWaterMark(string filterText, string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                if (!content.ToLower().StartsWith(filterText.TrimEnd().ToLower()))
                {
                    return;
                }
                bool foundTag = false;
                var para = m_textBox.Document.Blocks.FirstBlock as Paragraph;
                if (para != null)
                {
                    foreach (var inline in para.Inlines)
                    {
                        if (inline is InlineUIContainer && ((InlineUIContainer)inline).Child != null)
                        {
                            // Each inline container is cast to TextBlock, which holds because only
                            // TextBlocks are ever added as UI inlines in this control.
                            var tag = ((TextBlock)((InlineUIContainer)inline).Child).Tag as string;
                            if (!string.IsNullOrEmpty(tag) && tag.Equals(WATER_MARK_TAG))
                            {
                                ((TextBlock)((InlineUIContainer)inline).Child).Text = content.Trim().Remove(0, filterText.Trim().Length);
                                foundTag = true;
                            }
                        }
                    }

                    if (!foundTag)
                    {
                        foundTag = true;
                        var remainText = new TextBlock();
                        var newRemainText = content.Remove(0, filterText.Trim().Length);
                        remainText.Text = newRemainText;
                        remainText.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(WATER_MARK_FOREGROUND);
                        remainText.Tag = WATER_MARK_TAG;
                        if (para != null)
                        {
                            // Adding a UIElement to an InlineCollection wraps it in an
                            // InlineUIContainer, which is why the readers look for that type and
                            // then its Child.
                            para.Inlines.Add(remainText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// TextRange.Text ends each paragraph with "\r\n"; removing it turns a single paragraph
        /// "abc" into "abc".
        /// </summary>
        string GetText(RichTextBox richTextBox)
        {
            TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

            var text = textRange.Text;
            if (text.Contains("\r\n"))
            {
                text = text.Replace("\r\n", string.Empty);
            }
            return text;
        }

        /// <summary>
        /// Restores a recent search into the input: each stored MatchedItem becomes an underlined
        /// chip, the rest becomes a plain Run, and the entry moves to the front of the stored list.
        /// sendRequest is true for a mouse click and false for Tab. Afterwards it saves the list
        /// and refreshes the popup from the new text.
        /// </summary>
        private void HandleRecentItem(RecentSearches item, bool sendRequest)
        {
            if (item != null)
            {
                _matchedItemList.Clear();
                var tmpList = GetRecentSearches();
                if (tmpList != null)
                {
                    ignoreFlag = true;
                    m_textBox.Document.Blocks.Clear();
                    par.Inlines.Clear();
                    tmpList.ForEach(x =>
                    {
                        x.IsVisible = true;
                        x.IsFirstItem = false;
                    });

                    // Changing the list during foreach is only safe because the loop breaks
                    // straight after the move.
                    foreach (var x in tmpList)
                    {
                        // Matches by text, not by reference, because tmpList holds fresh objects
                        // deserialized from settings.
                        if (item.SearchingContent.Equals(x.SearchingContent))
                        {
                            tmpList.Remove(x);
                            tmpList.Insert(0, x);
                            break;
                        }
                    }

                    if (item.MatchedItems != null && item.MatchedItems.Count > 0)
                    {
                        // Stored SearchingContent begins with the chip names, each followed by a
                        // space, as AddRecentSearch builds it, so removing their summed length
                        // leaves the typed part. Chip "Bob " (4) with "Bob hello" leaves the Run
                        // "hello".
                        var length = 0;
                        foreach (var matchedItem in item.MatchedItems)
                        {
                            var textblock = new TextBlock();
                            textblock.TextDecorations = TextDecorations.Underline;
                            if (matchedItem.Contact != null)
                            {
                                textblock.Text = AddWhiteSpace(matchedItem.Contact.FullName);
                            }
                            // If an item carries both a contact and a room, the room name wins.
                            if (matchedItem.Room != null)
                            {
                                textblock.Text = AddWhiteSpace(matchedItem.Room.Name);
                            }
                            length += textblock.Text.Length;
                            textblock.Tag = matchedItem;
                            par.Inlines.Add(textblock);
                            _matchedItemList.Add(matchedItem);
                        }
                        par.Inlines.Add(new Run { Text = item.SearchingContent.Remove(0, length) });
                    }
                    else
                    {
                        par.Inlines.Add(new Run { Text = item.SearchingContent });
                    }

                    // Set again right before re-adding the paragraph so the TextChanged raised by
                    // the add is not filtered as typing.
                    ignoreFlag = true;
                    m_textBox.Document.Blocks.Add(par);
                    m_textBox.CaretPosition = m_textBox.Document.ContentEnd;
                    m_DeleteButton.Visibility = Visibility.Visible;
                    if (sendRequest)
                    {
                        EventManager.Instance.Send(new MessageSearchEvent
                        {
                            SearchItem = new RecentSearches
                            {
                                SearchingContent = GetText(m_textBox)
                            },
                            TransferMatchedItemList = _matchedItemList
                        });
                    }
                    m_contentTextBox.Text = string.Empty;

                }
                recentSearchList = new ObservableCollection<RecentSearches>(tmpList);
                SaveRecentSearch();

                // With nothing left in the box the popup content is up to five recent searches,
                // the first one flagged; with no recents the popup is closed.
                if (string.IsNullOrEmpty(GetText(m_textBox)))
                {
                    searchSourceCollection.Clear();
                    if (recentSearchList.Count > 0)
                    {
                        recentSearchList.First().IsFirstItem = true;
                        searchSourceCollection.Add(new CollectionContainer { Collection = recentSearchList.Take(5)});
                    }
                    else
                    {
                        Reset();
                    }
                    
                }
                else
                {
                    DoFilter();
                }
            }
        }

		/// <summary>
		/// Entries other than recent searches are resolved from the element under the pointer with
		/// ContainerFromElement, not from SelectedItem. Recent searches are restored and searched
		/// at once. The popup is closed in both cases.
		/// </summary>
		void m_ListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (m_ListView != null)
			{
                var dep = e.OriginalSource as DependencyObject;
                if (!(m_ListView.SelectedItem is RecentSearches))
                {
                    var item = ItemsControl.ContainerFromElement(m_ListView, dep) as ListViewItem;
                    if (item != null)
                    {
                        OpenChatOrAdd(item.Content);
                    }
                }
                else
                {
                    var item = (m_ListView.SelectedItem as RecentSearches);
                    HandleRecentItem(item, true);
                    
                }
                
                Reset();
			}
		}

        /// <summary>
        /// The placeholder and the delete button follow the same test: no plain text and no chips.
        /// </summary>
        private void ShouldDisplaySearch()
        {
            var localText = GetNormalText();

            m_contentTextBox.Text = string.IsNullOrEmpty(localText) && _matchedItemList.Count == 0 ? SEARCH : string.Empty;
            m_DeleteButton.Visibility = string.IsNullOrEmpty(localText) && _matchedItemList.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Returns the input text with one space removed, at its last space, for each chip or hint
        /// container in the paragraph; the other text is kept.
        /// </summary>
        private string GetNormalText()
        {
            var localText = GetText(m_textBox);
            var para = m_textBox.Document.Blocks.FirstBlock as Paragraph;
            if (para != null)
            {
                foreach (var inline in para.Inlines)
                {
                    if (inline is InlineUIContainer && ((InlineUIContainer)inline).Child != null)
                    {
                        var textBlock = (TextBlock)((InlineUIContainer)inline).Child;
                        var tag = textBlock.Tag as string;
                        if(textBlock.Tag is MatchedItem || (!string.IsNullOrEmpty(tag) && tag.Equals(WATER_MARK_TAG)))
                        {
                            localText = localText.Remove(localText.LastIndexOf(' '), 1);
                        }
                    }
                }
            }
            return localText;
        }
		/// <summary>
		/// Order matters: caret fix, skip flags, source reload, chip recount from tags, DoFilter,
		/// then the hint and placeholder refresh, which both depend on the filtered popup.
		/// </summary>
		void m_textBox_TextChanged(object sender, TextChangedEventArgs e)
		{
            
            // Runs before the skip checks, so it also applies to programmatic edits. When only the
            // hint remains, the caret moves to the start so new typing lands before the grey text.
            if (hasWaterMark() && GetNormalText().Length ==0 && _matchedItemList.Count == 0)
            {
                m_textBox.CaretPosition = m_textBox.Document.ContentStart;
            }

            if(ignoreTextChangedEvent)
            {            
                return;
            }

            if (ignoreFlag)
            {
                ignoreFlag = false;
                return;
            }

            // Contains everything TextRange reports, including chip and hint text; GetNormalText
            // is used wherever only typed text counts.
            filterText = GetText(m_textBox);
            // Reloads every source and clears the matched lists; DoFilter narrows them again
            // below.
            GetSearchSource();
            // With no plain text the popup lists up to five recent searches and opens if any
            // exist.
            if (string.IsNullOrEmpty(GetNormalText()))
            {
                searchSourceCollection.Clear();
                searchSourceCollection.Add(new CollectionContainer { Collection = recentSearchList.Take(5) });
                m_Popup.IsOpen = recentSearchList.Count > 0;
                SetListViewScrollToHome();
            }

            var para = m_textBox.Document.Blocks.FirstBlock as Paragraph;
            if (para == null)
            {
                return;
            }
            // The chips are rebuilt from the TextBlock tags on each processed change, so the list
            // matches what is actually in the editor.
            _matchedItemList.Clear();
            if (para != null)
            {
                foreach (var inline in para.Inlines)
                {
                    if (inline is InlineUIContainer && ((InlineUIContainer)inline).Child != null)
                    {
                        var textBlock = (TextBlock)((InlineUIContainer)inline).Child;
                        var matchedItem = textBlock.Tag;
                        if (matchedItem is MatchedItem)
                        {
                            _matchedItemList.Add(matchedItem as MatchedItem);
                            
                        }
                    }
                }
            }
            DoFilter();
            // The hint comes from the first popup item and is only shown while the popup is open
            // and the input has non-blank text; otherwise any hint is cleared.
            if (m_ListView.Items.Count > 0 && m_Popup.IsOpen && !string.IsNullOrEmpty(GetText(m_textBox).Trim()))
            {
                var firstItemText = GetContent(m_ListView.Items[0], false);
                if (!string.IsNullOrEmpty(firstItemText) && !string.IsNullOrEmpty(filterText))
                {
                    ignoreTextChangedEvent = true;
                    ChangeWaterMark(filterText, firstItemText);
                    ignoreTextChangedEvent = false;
                }
            }
            else
            {
                ClearWaterMark();
            }

            // An empty input with no chips also clears the hint, even if the branch above set one.
            if (string.IsNullOrEmpty(filterText))
            {
                if (_matchedItemList == null || _matchedItemList.Count == 0)
                {
                    ClearWaterMark();
                    
                }
            }

            ShouldDisplaySearch();
		}

        /// <summary>
        /// True when a TextBlock in the first paragraph carries the hint tag; the scan stops at the
        /// first match.
        /// </summary>
        private bool hasWaterMark()
        {
            var foundTag = false;
            var para = m_textBox.Document.Blocks.FirstBlock as Paragraph; ;
            if (para != null)
            {
                foreach (var inline in para.Inlines)
                {
                    if (inline is InlineUIContainer && ((InlineUIContainer)inline).Child != null)
                    {
                        var tag = ((TextBlock)((InlineUIContainer)inline).Child).Tag as string;
                        if (!string.IsNullOrEmpty(tag) && tag.Equals(WATER_MARK_TAG))
                        {
                            foundTag = true;
                            break;
                        }
                    }
                }
            }
            return foundTag;
        }

        /// <summary>
        /// Empties the hint text but keeps its TextBlock, so ChangeWaterMark later reuses it
        /// instead of appending a second one.
        /// </summary>
        private void ClearWaterMark()
        {
            var para = m_textBox.Document.Blocks.FirstBlock as Paragraph; ;
            if (para != null)
            {
                foreach (var inline in para.Inlines)
                {
                    if (inline is InlineUIContainer && ((InlineUIContainer)inline).Child != null)
                    {
                        var textBlock = (TextBlock)((InlineUIContainer)inline).Child;
                        var tag = textBlock.Tag as string;
                        if (!string.IsNullOrEmpty(tag) && tag.Equals(WATER_MARK_TAG))
                        {
                            textBlock.Text = string.Empty;
                        }
                    }
                }
            }
            
        }

        private void JumpToEnd()
        {
            // go to end
            TextPointer caretPosition = m_textBox.CaretPosition;
            if (caretPosition != null)
            {
                m_textBox.CaretPosition = caretPosition.DocumentEnd;
            }
        }

        /// <summary>
        /// Two modes. For a modifier it searches backwards for a space before the caret, replaces
        /// the text from there to the caret with one space and appends the modifier; with no space
        /// found the whole input becomes just the modifier. Otherwise the contact or room becomes a
        /// new MatchedItem and the paragraph is rebuilt from chips only, so any plain typed text is
        /// dropped.
        /// </summary>
        private void AddUnderline(object item, bool isModifier = false)
        {
            var localText = GetText(m_textBox);
            var caretPosition = m_textBox.CaretPosition;
            bool hasUIElement;
            TextPointer foundPosition = null;
            var chosenContent = GetContent(item);
            if (isModifier)
            {
                foundPosition = SearchForComma(caretPosition, out hasUIElement, " ");
                if (foundPosition == null)
                {
                    ignoreFlag = true;
                    m_textBox.Document.Blocks.Clear();
                    par.Inlines.Clear();
                    par.Inlines.Add(chosenContent.TrimEnd());
                    ignoreFlag = true;
                    m_textBox.Document.Blocks.Add(par);

                    JumpToEnd();
                    return;
                }
                // Assigning to Selection.Text replaces the selected range, here from the found
                // space to the caret.
                m_textBox.Selection.Select(foundPosition, m_textBox.CaretPosition);
                m_textBox.Selection.Text = " ";
                ignoreFlag = true;
                par.Inlines.Add(chosenContent.TrimEnd());
                JumpToEnd();
                return;
            }
            // The chip shows the suggestion's FullName or Name, which for prefixed suggestions
            // still starts with the modifier text.
            if (item is MatchedContact)
            {
                var matchedItem = new MatchedItem
                {
                    Contact = item as MatchedContact
                };
                _matchedItemList.Add(matchedItem);
            }
            else if (item is MatchedRoom)
            {
                var matchedItem = new MatchedItem
                {
                    Room = item as MatchedRoom
                };
                _matchedItemList.Add(matchedItem);
            }
            ignoreFlag = true;
            m_textBox.Document.Blocks.Clear();
            par.Inlines.Clear();
            // All chips are recreated in list order, each an underlined TextBlock with a trailing
            // space and its MatchedItem as Tag.
            foreach (var matchedItemFromList in _matchedItemList)
            {
                var textblock = new TextBlock();
                textblock.Tag = matchedItemFromList;
                textblock.TextDecorations = TextDecorations.Underline;
                if (matchedItemFromList.Contact != null)
                {
                    textblock.Text = AddWhiteSpace(matchedItemFromList.Contact.FullName);
                }
                else if (matchedItemFromList.Room != null)
                {
                    textblock.Text = AddWhiteSpace(matchedItemFromList.Room.Name);
                    
                }
                par.Inlines.Add(textblock);
            }
            ignoreFlag = true;
            m_textBox.Document.Blocks.Add(par);
            m_textBox.CaretPosition = m_textBox.Document.ContentEnd;
            
        }

		/// <summary>
		/// While the popup is open the keys drive the list, and any unhandled key returns without
		/// setting Handled, so ordinary typing still reaches the editor. With the popup closed only
		/// Enter is taken, and it runs a search.
		/// </summary>
		void m_textBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
            if (m_Popup.IsOpen)
			{
				var selectedIndex = m_ListView.SelectedIndex;
				var selectedItem = m_ListView.SelectedItem;
				switch (e.Key)
				{
                    case Key.Up:
                        // Up stops at the first item; from index 0 nothing changes.
                        if (selectedIndex > 0)
                        {
                            m_ListView.SelectedIndex = selectedIndex - 1;
                            m_ListView.ScrollIntoView(m_ListView.SelectedItem);
                        }
                        break;
                    case Key.Down:
                        if (selectedIndex < m_ListView.Items.Count)
                        {
                            m_ListView.SelectedIndex = selectedIndex + 1;
                            m_ListView.ScrollIntoView(m_ListView.SelectedItem);
                        }
                        break;
                    // With nothing selected, OpenChatOrAdd gets null and sends a free-text search
                    // of the trimmed input.
                    case Key.Enter:
                        OpenChatOrAdd(selectedItem);
                        break;
                    // Tab completes the selected item, or the first one if none is selected, and
                    // is marked handled so focus stays in the input.
                    case Key.Tab:
                        if (m_ListView.Items.Count > 0)
                        {
                            if (selectedItem != null)
                            {
                                AddSelectedItemToInputBox(selectedItem);
                            }
                            else
                            {
                                AddSelectedItemToInputBox(m_ListView.Items[0]);
                            }
                        }
                        Reset();
                        e.Handled = true;

                        break;
                    // Closes the popup and reloads the sources without filtering.
                    case Key.Escape:
						Reset();
						GetSearchSource();
                        break;
                    default:
                        return;
                }
                e.Handled = true;
			}
			else if(e.Key == Key.Enter)
			{
				Search();
                e.Handled = true;
			}
		}

		/// <summary>
		/// Sends the raw text with the current chips, then records the same text as a recent
		/// search, then closes the popup.
		/// </summary>
		private void Search()
		{
            EventManager.Instance.Send(new MessageSearchEvent() { SearchItem = new RecentSearches {SearchingContent = GetText(m_textBox)}, TransferMatchedItemList = _matchedItemList });
            AddRecentSearch(GetText(m_textBox));
            Reset();
		}

		/// <summary>
		/// The placeholder comes back only when neither typed text nor chips remain.
		/// </summary>
		void m_textBox_LostFocus(object sender, RoutedEventArgs e)
		{
            if (string.IsNullOrEmpty(GetNormalText()) && _matchedItemList.Count == 0)
            {
				m_contentTextBox.Text = SEARCH;
            }
            else
            {
                m_contentTextBox.Text = string.Empty;
            }
           
			Reset();
		}

		/// <summary>
		/// Replays TextChanged with null arguments to rebuild the suggestions on focus; the handler
		/// never reads its arguments. Clearing ignoreFlag first stops a pending skip from
		/// swallowing this replay.
		/// </summary>
		void m_textBox_GotFocus(object sender, RoutedEventArgs e)
		{
			ignoreFlag = false;
			m_textBox_TextChanged(new object(), null);
		}

		private void SetListViewScrollToHome()
		{
            var scrollViewer = VisualHelper.FindChildOfType<ScrollViewer>(m_ListView);
			if (scrollViewer != null)
			{
				scrollViewer.ScrollToHome();
			}
		}

		/// <summary>
		/// Each source is narrowed to entries whose text starts with the typed text (ignoring case)
		/// and is replaced by that subset: at most five recent searches, and at most three contacts
		/// and three rooms sorted by name. Because the lists are narrowed in place, callers
		/// normally run GetSearchSource first to refill them.
		/// </summary>
		void DoFilter()
		{
			string localText = GetNormalText();
			foreach (var item in recentSearchList)
			{
                item.IsVisible = FilterPredicate(item.SearchingContent, localText);
			}
			recentSearchList = new ObservableCollection<RecentSearches>(recentSearchList.Where(x => x.IsVisible).Take(5));
			if(recentSearchList.Count > 0)
			{
				recentSearchList.First().IsFirstItem = true;
			}

			foreach (var item in contactList)
			{
				item.IsVisible = FilterPredicate(item.Profile.FullName, localText);
			}

			contactList = new ObservableCollection<Contact>(contactList.Where(x => x.IsVisible).OrderBy(x=> x.Profile.FullName).Take(3));
			if (contactList.Count > 0)
			{
				contactList.First().IsFirstItem = true;
			}

            matchedContactList.Clear();
            var fromFilterText = string.Empty;
            if (_matchedItemList != null)
            {
                // Contact-prefix suggestions appear only while no contact chip exists. The first
                // five characters of the untrimmed text are removed and the rest is trimmed at the
                // start, so for a five-character prefix P the input "P bo" yields "bo", which
                // matches "Bob".
                if (!_matchedItemList.Any(x => x != null && x.Contact != null) && localText.Trim().ToLower().StartsWith(CONTACT_MODIFIER))
                {
                    fromFilterText = localText.Remove(0, 5);
                    if (!string.IsNullOrWhiteSpace(fromFilterText))
                    {
                        var fromFilteredContact = fromContactList.Where(x => x.FullName.ToLower().StartsWith(fromFilterText.ToLower().TrimStart())).OrderBy(x => x.FullName).Take(3);
                        foreach (var x in fromFilteredContact)
                        {
                            hasMatchedContact = true;
                            matchedContactList.Add(new MatchedContact { FullName = CONTACT_MODIFIER + x.FullName, Id = x.Id, Email = x.Email });
                        }
                    }
                }
            }

            if(_matchedItemList != null)
            {
				if(!_matchedItemList.Any(x => x != null && x.Room != null))
				{

                    foreach (var item in roomList)
                    {
                        item.IsVisible = FilterPredicate(item.Name, localText);
                    }

                    roomList = new ObservableCollection<ChatRoom>(roomList.Where(x => x.IsVisible).OrderBy(x => x.Name).Take(3));
                    if (roomList.Count > 0)
                    {
                        roomList.First().IsFirstItem = true;
                    }

                    // Room-prefix suggestions are built the same way after removing three
                    // characters, but only when the contact prefix produced nothing in this pass.
                    if (!hasMatchedContact)
                    {
                        var inFilterText = string.Empty;
                        if (localText.Trim().ToLower().StartsWith(ROOM_MODIFIER))
                        {
                            inFilterText = localText.Remove(0, 3);
                            if (!string.IsNullOrWhiteSpace(inFilterText))
                            {
                                var x = inRoomList.Where(m => m.Name.ToLower().StartsWith(inFilterText.ToLower().TrimStart())).OrderBy(n => n.Name).Take(3);
                                foreach (var r in x)
                                {
                                    matchedRoomList.Add(new MatchedRoom { Name = ROOM_MODIFIER + r.Name, Id = r.Id });
                                }
                            }
                        }
                    }
                    hasMatchedContact = false;
				}
            }

			// Without chips, plain prefix matches are offered as prefixed suggestions flagged
			// IsContact or IsChatRoom. GetContent and AddSelectedItemToInputBox later strip the
			// prefix from these.
			if (contactList.Count > 0 && !string.IsNullOrEmpty(localText) && _matchedItemList.Count == 0)
			{
				var selectedItems = contactList.Where(x => x.Profile.FullName.ToLower().StartsWith(localText.ToLower())).OrderBy(x => x.Profile.FullName).Take(3);
				foreach (var item in selectedItems)
				{
                    matchedContactList.Add(new MatchedContact{ FullName = CONTACT_MODIFIER + item.Profile.FullName, Id = item.Id, Email = item.Profile.Email, IsContact = true });
                }
			}
            // Only the first entry of each group gets IsFirstItem.
            if (matchedContactList.Count > 0)
            {
                matchedContactList.First().IsFirstItem = true;
            }

            if (roomList.Count > 0 && !string.IsNullOrEmpty(localText) && _matchedItemList.Count == 0)
            {
                var selectedItems = roomList.Where(x => x.Name.ToLower().StartsWith(localText.ToLower())).OrderBy(x => x.Name).Take(3);
                foreach (var item in selectedItems)
                {
                    matchedRoomList.Add(new MatchedRoom { Name = ROOM_MODIFIER + item.Name, Id = item.Id, IsChatRoom = true });
                }
            }
            if (matchedRoomList.Count > 0)
            {
                matchedRoomList.First().IsFirstItem = true;
            }

            foreach (var item in modifierList)
			{
				item.IsVisible = FilterPredicate(item.Content, localText);
			}
			modifierList = new ObservableCollection<Modifier>(modifierList.Where(x => x.IsVisible));

            searchSourceCollection.Clear();
            
            // Once chips exist, the popup keeps only the modifier-based matches; the plain lists
            // are emptied.
            if (_matchedItemList != null && _matchedItemList.Count > 0)
            {
                contactList.Clear();
                roomList.Clear();
                recentSearchList.Clear();
                modifierList.Clear();
            }
            searchSourceCollection.Add(new CollectionContainer { Collection = recentSearchList });
            searchSourceCollection.Add(new CollectionContainer { Collection = matchedContactList });
            searchSourceCollection.Add(new CollectionContainer { Collection = matchedRoomList });
            searchSourceCollection.Add(new CollectionContainer { Collection = contactList });
            searchSourceCollection.Add(new CollectionContainer { Collection = roomList });
            if (!string.IsNullOrEmpty(localText))
            {
                searchSourceCollection.Add(new CollectionContainer { Collection = modifierList });
            }
            // The popup opens when at least one group has entries and closes when all are empty.
            m_Popup.IsOpen = recentSearchList.Count > 0 || contactList.Count > 0 || roomList.Count > 0 || modifierList.Count > 0 || matchedContactList.Count > 0 || matchedRoomList.Count > 0;
		}

        /// <summary>
        /// Shared contact and room caches; the loaders read and fill them through these properties,
        /// and assigning a new collection replaces the cache.
        /// </summary>
        public ObservableCollection<ChatRoom> ChatSearchAutoCompleteRooms
        {
            get
            {
                return chatSearchAutoCompleteRooms;
            }
            set
            {
                chatSearchAutoCompleteRooms = value;
            }
        }

        public ObservableCollection<ChatSearchAutoCompleteContact> ChatSearchAutoCompleteContacts
        {
            get
            {
                return chatSearchAutoCompleteContacts;
            }
            set
            {
                chatSearchAutoCompleteContacts = value;
            }
        }

		/// <summary>
		/// Reloads every source, then clears the matched lists that DoFilter rebuilds.
		/// </summary>
		private void GetSearchSource()
		{
			LoadRecentSearches();
			LoadContactSearches();
			LoadRoomSearches();
			LoadModifiers();
			matchedContactList.Clear();
            matchedRoomList.Clear();
        }

        /// <summary>
        /// An empty or missing stored list leaves recentSearchList as it was, which may be a subset
        /// from an earlier filter.
        /// </summary>
        private void LoadRecentSearches()
        {
            var list = GetRecentSearches();
            if(list != null && list.Count > 0)
            {
                list.First().IsFirstItem = true;
                recentSearchList = new ObservableCollection<RecentSearches>(list);
            }
        }

        /// <summary>
        /// With a filled cache, each entry is wrapped in a new Contact for contactList and the
        /// cache is copied into fromContactList. With an empty cache a repository load is started
        /// at most once per DELAY_SECOND; its callback fills only the cache, so its contacts show
        /// on a later call.
        /// </summary>
        private void LoadContactSearches()
        {
            if (ChatSearchAutoCompleteContacts.Count > 0)
            {
                chatSearchAutoCompleteContacts.ToList().ForEach(x =>
                {
                    x.IsVisible = true;
                    x.IsFirstItem = false;
                });
                contactList = new ObservableCollection<Contact>();
                for (int i = 0; i < ChatSearchAutoCompleteContacts.Count; i++)
                {
                    var tmpContact = new Contact();
                    tmpContact.Profile = ChatSearchAutoCompleteContacts[i];
                    contactList.Add(tmpContact);
                }
                fromContactList = new ObservableCollection<ChatSearchAutoCompleteContact>(ChatSearchAutoCompleteContacts);
            }
            else
            {
                var newDateTime = System.DateTime.Now;
                if (newDateTime.Subtract(dateTimeContact).TotalSeconds > DELAY_SECOND)
                {
                    dateTimeContact = newDateTime;
                    EvmevoRepository<ChatSearchAutoCompleteContact>.Instance.Load(null, null, contacts =>
                    {
                        if (contacts.Count > 0)
                        {
                            ChatSearchAutoCompleteContacts.Clear();
                            foreach (var x in contacts)
                            {
                                ChatSearchAutoCompleteContacts.Add(x);
                            }

                            chatSearchAutoCompleteContacts.ToList().ForEach(x =>
                            {
                                x.IsVisible = true;
                                x.IsFirstItem = false;
                            });
                            fromContactList = new ObservableCollection<ChatSearchAutoCompleteContact>(ChatSearchAutoCompleteContacts);
                        }
                    }, err =>
                    {
                        LogManager.Instance.LogError($"[MessageSearchControl] Error loading contacts....{err.Message}");
                    },
                    true);
                }
            }
        }

        /// <summary>
        /// With a filled cache, roomList gets new ChatRoom copies (Id and Name only), so DoFilter's
        /// flag changes don't reach the cached objects, while inRoomList shares them. With an empty
        /// cache it asks the chat client for all rooms, throttled like contacts; the timestamp
        /// moves forward even when no client is available.
        /// </summary>
        private void LoadRoomSearches()
        {
            if (ChatSearchAutoCompleteRooms.Count > 0)
            {
                chatSearchAutoCompleteRooms.ToList().ForEach(x =>
                {
                    x.IsVisible = true;
                    x.IsFirstItem = false;
                });
                roomList = new ObservableCollection<ChatRoom>();
                for (int i = 0; i < ChatSearchAutoCompleteRooms.Count; i++)
                {
                    var tmpRoom = new ChatRoom();
                    tmpRoom.Id = ChatSearchAutoCompleteRooms[i].Id;
                    tmpRoom.Name = ChatSearchAutoCompleteRooms[i].Name;
                    roomList.Add(tmpRoom);
                }
                inRoomList = new ObservableCollection<ChatRoom>(ChatSearchAutoCompleteRooms);
            }
            else
            {
                var newDateTime = System.DateTime.Now;
                if (newDateTime.Subtract(dateTimeRoom).TotalSeconds > DELAY_SECOND)
                {
                    dateTimeRoom = newDateTime;
                    IChatClient iChatClient;
                    if (ChimeClientManager.Instance.TryGetChatClient(out iChatClient))
                    {
                        iChatClient.GetAllRooms(rooms =>
                        {
                            if (rooms.Count > 0)
                            {
                                ChatSearchAutoCompleteRooms.Clear();
                                foreach (var x in rooms)
                                {
                                    ChatSearchAutoCompleteRooms.Add(x);
                                }
                            }

                            // The flags are reset and inRoomList rebuilt even when the reply holds
                            // no rooms.
                            chatSearchAutoCompleteRooms.ToList().ForEach(x =>
                            {
                                x.IsVisible = true;
                                x.IsFirstItem = false;
                            });
                            inRoomList = new ObservableCollection<ChatRoom>(ChatSearchAutoCompleteRooms);
                        }, (err, code)=>
                        {
                            LogManager.Instance.LogError($"[MessageSearchControl] Error loading rooms... {err}");
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh two-entry list on each load, contact modifier first, so earlier filtering
        /// never persists.
        /// </summary>
        private void LoadModifiers()
        {
            modifierList = new ObservableCollection<Modifier>
            {
                new Modifier
                {
                    Content = CONTACT_MODIFIER
                },
                new Modifier
                {
                    Content = ROOM_MODIFIER
                }
            };
        }

        /// <summary>
        /// Tab completion: replaces the input with the item's plain text plus a trailing space. A
        /// modifier gets no space so typing continues right after it. Prefixed suggestions flagged
        /// IsContact or IsChatRoom lose their five- or three-character prefix, other matched items
        /// become chips, and recent searches are restored without being sent.
        /// </summary>
        private void AddSelectedItemToInputBox(object selectedItem)
        {
            var localText = GetText(m_textBox);
            if (selectedItem is RecentSearches)
            {
                var tmp = (selectedItem as RecentSearches);
                HandleRecentItem(tmp, false);
                return;
            }
            if (selectedItem is Modifier)
            {
                ignoreFlag = true;
                m_textBox.Document.Blocks.Clear();
                par.Inlines.Clear();
                var modifier = selectedItem as Modifier;
                par.Inlines.Add(modifier.Content);

            }
            else if (selectedItem is Contact)
            {
                ignoreFlag = true;
                m_textBox.Document.Blocks.Clear();
                par.Inlines.Clear();
                var contact = selectedItem as Contact;
                par.Inlines.Add(contact.Profile.FullName);

            }
            else if (selectedItem is ChatRoom)
            {
                ignoreFlag = true;
                m_textBox.Document.Blocks.Clear();
                par.Inlines.Clear();
                var chatRoom = selectedItem as ChatRoom;
                par.Inlines.Add(chatRoom.Name);

            }
            else if (selectedItem is MatchedContact)
            {
                var tmp = selectedItem as MatchedContact;
                if (tmp.IsContact)
                {
                    ignoreFlag = true;
                    m_textBox.Document.Blocks.Clear();
                    par.Inlines.Clear();
                    par.Inlines.Add(tmp.FullName.Remove(0, 5));
                }
                else
                {
                    AddUnderline(tmp);
                    return;
                }
            }
            else if (selectedItem is MatchedRoom)
            {
                var tmp = selectedItem as MatchedRoom;
                if (tmp.IsChatRoom)
                {
                    ignoreFlag = true;
                    m_textBox.Document.Blocks.Clear();
                    par.Inlines.Clear();
                    par.Inlines.Add(tmp.Name.Remove(0, 3));
                }
                else
                {
                    AddUnderline(tmp);
                    return;
                }
            }
            else
            {
                // Unknown item types put the current text back unchanged and close the popup.
                ignoreFlag = true;
                m_textBox.Document.Blocks.Clear();
                par.Inlines.Clear();
                par.Inlines.Add(localText);
                ignoreFlag = true;
                m_textBox.Document.Blocks.Add(par);
                JumpToEnd();
                Reset();
                return;
            }

            if (!(selectedItem is Modifier))
            {
                par.Inlines.Add(" ");
            }
            m_contentTextBox.Text = string.Empty;
            ignoreFlag = true;
            m_textBox.Document.Blocks.Add(par);
            JumpToEnd();
            Reset();
        }

        /// <summary>
        /// Returns the text a suggestion stands for; unknown types and null yield an empty string.
        /// For a MatchedContact flagged IsContact with FullName equal to a five-character prefix
        /// followed by "Bob", the result is "Bob".
        /// </summary>
        private string GetContent(object selectedItem, bool isForAdded = true)
        {
            var content = string.Empty;
            if (selectedItem != null)
            {
                if (selectedItem is Contact)
                {
                    content = (selectedItem as Contact).Profile.FullName;
                }
                else if (selectedItem is ChatRoom)
                {
                    content = (selectedItem as ChatRoom).Name;
                }
                else if (selectedItem is RecentSearches)
                {
                    content = (selectedItem as RecentSearches).SearchingContent;
                }
                else if (selectedItem is MatchedContact)
                {
                   
                    var selectedContent = selectedItem as MatchedContact;
                    content = isForAdded ? selectedContent.FullName : selectedContent.FullName;
                    if (selectedContent.IsContact)
                    {
                        content = content.Remove(0, 5);
                    }
                }
                else if (selectedItem is MatchedRoom)
                {
                    var selectedContent = selectedItem as MatchedRoom;
                    content = isForAdded ? selectedContent.Name : selectedContent.Name;
                    if (selectedContent.IsChatRoom)
                    {
                        content = content.Remove(0, 3);
                    }
                }
                else if (selectedItem is Modifier)
                {
                    content = (selectedItem as Modifier).Content;
                }
            }
            return content;
        }

        public ChatRoom InRoom
        {
            get
            {
                return inRoom;
            }
            set
            {
                inRoom = value;
            }
        }

        public Profile FromContact
        {
            get
            {
                return fromContact;
            }
            set
            {
                fromContact = value;
            }
        }

        /// <summary>
        /// Null sends a free-text search of the trimmed input. A Contact or ChatRoom is sent as the
        /// search item itself. A recent search is recorded, sent and written back into the input
        /// with a trailing space. Matched items and modifiers go through AddUnderline. The popup is
        /// then closed.
        /// </summary>
        private void OpenChatOrAdd(object selectedItem)
        {
            if (selectedItem == null)
            {
                if (m_Popup.IsOpen)
                {
                    Reset();
                }
                EventManager.Instance.Send(new MessageSearchEvent() { SearchItem = null, SearchingContent = GetText(m_textBox).Trim() });
                return;
            }

            ignoreTextChangedEvent = true;
            if (selectedItem is Contact || selectedItem is ChatRoom)
            {
                EventManager.Instance.Send(new MessageSearchEvent() { SearchItem = selectedItem });
            }
            else if (selectedItem is RecentSearches)
            {
                var item = selectedItem as RecentSearches;
                // This stores the chosen entry's text, not the typed filterText.
                AddRecentSearch(item.SearchingContent);
                // Cleared here, so during the rebuild below only the one-shot ignoreFlag holds
                // back TextChanged.
                ignoreTextChangedEvent = false;
                EventManager.Instance.Send(new MessageSearchEvent() { SearchItem = item.SearchingContent.Trim(), SearchingContent = item.SearchingContent.Trim() });
                ignoreFlag = true;
                m_textBox.Document.Blocks.Clear();
                par.Inlines.Clear();
                par.Inlines.Add(item.SearchingContent);
                ignoreFlag = true;
                m_textBox.Document.Blocks.Add(par);
                par.Inlines.Add(" ");
                JumpToEnd();
            }
            else if (selectedItem is MatchedContact || selectedItem is MatchedRoom || selectedItem is Modifier)
            {
                if (selectedItem is Modifier)
                {
                    AddUnderline(selectedItem, true);
                }
                else
                {
                    AddUnderline(selectedItem, false);
                }
            }
            ignoreTextChangedEvent = false;
            Reset();
        }

		/// <summary>
		/// Looks backwards through the caret's run for the last occurrence of text and returns the
		/// position just after it. For run "to: bob" with the caret at the end and text " ", i is
		/// 3, becomes 4, and the offset is -(7 - 4) = -3, so the result lies before "bob". If
		/// nothing is found, it steps into the previous inline searching for ":", returns a
		/// container's end with isUIContainer true, or returns null.
		/// </summary>
		private static TextPointer SearchForComma(TextPointer startPos, out bool isUIContainer, string text = ":")
		{
			TextPointer position;
			string s = startPos.GetTextInRun(LogicalDirection.Backward);
			int i = s.LastIndexOf(text);

			if (i == -1)
			{
				Inline inline = startPos.Parent as Inline;
				// A pointer sitting directly in the paragraph has no Inline parent, so the
				// paragraph's last inline is tried instead.
				if (inline == null && startPos.Paragraph != null)
					inline = startPos.Paragraph.Inlines.LastInline;
				if (inline is Run && inline.PreviousInline != null)
				{
					return SearchForComma(inline.PreviousInline.ContentEnd, out isUIContainer, ":");
				}
				else if (inline is InlineUIContainer)
				{
					isUIContainer = true;
					return inline.ContentEnd;
				}

				isUIContainer = false;
				return null;
			}

			i = i + 1;

			isUIContainer = false;
			position = startPos.GetPositionAtOffset(-(s.Length - i));

			return position;
		}

        /// <summary>
        /// Clearing the selection raises SelectionChanged with null, which returns at once; then
        /// the hint is emptied and the popup closes.
        /// </summary>
        private void Reset()
        {
            m_ListView.SelectedItem = null;
            ClearWaterMark();
            m_Popup.IsOpen = false;
        }

        /// <summary>
        /// An empty key matches nothing; otherwise it is an ordinal case-insensitive prefix test,
        /// so "bo" matches "Bob".
        /// </summary>
        private bool FilterPredicate(string searches, string filterKey)
        {
            if (string.IsNullOrEmpty(filterKey))
            {
                return false;
            }
            return searches.StartsWith(filterKey, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The trailing space separates a chip from the text after it; AddRecentSearch and
        /// HandleRecentItem rely on this same spacing to join and split SearchingContent.
        /// </summary>
        private string AddWhiteSpace(string originalText)
        {
            return originalText + " ";
        }

        /// <summary>
        /// The key is each chip name plus a space, then the trimmed text, so chip "Bob" with text "
        /// hello " gives "Bob hello". Blank text without chips is ignored. An entry with the same
        /// trimmed text moves to the front, and is replaced by a new entry carrying the current
        /// chips if its last contact or room id differs. Otherwise a new entry goes to the front,
        /// capped at MAX_RECENT_SEARCH_COUNT.
        /// </summary>
        private void AddRecentSearch(string text)
        {
			if (string.IsNullOrWhiteSpace(text))
			{
				if (_matchedItemList == null || _matchedItemList.Count == 0)
				{
                    return;
				}			}
            var tmpList = GetRecentSearches();
            string contactId = null;
            string roomId = null;
            MatchedContact contat = null;
            MatchedRoom matchedRoom = null;
            var newText = string.Empty;
            foreach (var item in _matchedItemList)
            {
                if (item.Contact != null)
                {
                    contat = item.Contact;
                    newText += AddWhiteSpace(contat.FullName);
                    contactId = contat.Id;
                }
                if (item.Room != null)
                {
                    matchedRoom = item.Room;
                    newText += AddWhiteSpace(matchedRoom.Name);
                    roomId = matchedRoom.Id;
                }
            }
            newText += text.Trim();
            if (tmpList != null)
            {
                recentSearchList = new ObservableCollection<RecentSearches>(tmpList);
                foreach (var item in tmpList)
                {
                    // Only the last contact id and last room id of each stored entry are kept for
                    // the comparison below.
                    string firstContactId = null;
                    string firstRoomId = null;
                    var firstText = item.SearchingContent.Trim();
                    if (item.MatchedItems != null && item.MatchedItems.Count > 0)
                    {
                        foreach (var matchedItem in item.MatchedItems)
                        {
                            if (matchedItem.Contact != null)
                            {
                                firstContactId = matchedItem.Contact.Id;
                            }
                            if (matchedItem.Room != null)
                            {
                                firstRoomId = matchedItem.Room.Id;
                            }
                        }
                    }
                    if (firstText.Trim().Equals(newText.Trim()))
                    {

                        if (contactId != firstContactId || roomId != firstRoomId)
                        {
                            var index = recentSearchList.IndexOf(item);
                            recentSearchList.RemoveAt(index);
                            recentSearchList.Insert(0, new RecentSearches { SearchingContent = newText, IsVisible = true, MatchedItems = _matchedItemList });
                            SaveRecentSearch();
                            return;
                        }
                        var reIndex = recentSearchList.IndexOf(item);
                        recentSearchList.RemoveAt(reIndex);
                        recentSearchList.Insert(0, item);
                        SaveRecentSearch();
                        return;
                    }
                }
            }

            if (recentSearchList.Count == MAX_RECENT_SEARCH_COUNT)
            {
                recentSearchList.RemoveAt(49);
            }
            recentSearchList.Insert(0, new RecentSearches { SearchingContent = newText, IsVisible = true, MatchedItems = _matchedItemList });
            SaveRecentSearch();
        }

        /// <summary>
        /// Serializes whatever recentSearchList holds at this moment; the callers here rebuild it
        /// from the full stored list first.
        /// </summary>
        private void SaveRecentSearch()
        {
            ConfigManager.AppSettings.RecentSearchesContent = string.Empty;
            ConfigManager.AppSettings.RecentSearchesContent = JsonConvert.SerializeObject(recentSearchList);
            ConfigManager.Save();
        }

        /// <summary>
        /// Returns null when the setting is empty or deserializes to null. The display flags are
        /// reset because they are serialized along with each entry.
        /// </summary>
        private List<RecentSearches> GetRecentSearches()
        {
            var content = ConfigManager.AppSettings.RecentSearchesContent;
            if (!string.IsNullOrEmpty(content))
            {
                var tmpList = JsonConvert.DeserializeObject<List<RecentSearches>>(content);
                if (tmpList != null)
                {
                    tmpList.ForEach(x =>
                    {
                        x.IsVisible = true;
                        x.IsFirstItem = false;
                    });
                    return tmpList;
                }
            }
            return null;
        }
        #endregion
    }
}
