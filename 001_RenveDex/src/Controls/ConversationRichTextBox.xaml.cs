/*
 * Shows a bound collection of message view models as rows of a one-column table inside a read-only
 * flow document, and turns scrolling at the edges into paging commands. Setting the Rows property
 * rebuilds the table, subscribes to the source's change notifications and adds the messages
 * already present. Each later change goes through UpdateScrollState and then OnRowsChanged, which
 * builds rows with the CreateNewTableRow methods. A message normally gets a "Name" header row
 * followed by a content row tagged with its message tag; date rows, search headers and separators
 * are added around them. Scroll and jump requests arrive through EventManager handlers registered
 * on Loaded, and the Copy command builds clipboard text from the selection in GetInlineText.
 */
namespace RenveDex.Controls
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using RenveDex.Converters;
    using RenveDex.Helpers;
	using RenveDex.Managers;
	using RenveDex.Models;
    using RenveDex.Properties;
    using RenveDex.ViewModels;
	using MahApps.Metro.Controls;
	using System.Windows.Resources;
    using EventManager = RenveDex.Managers.EventManager;

	public class ConversationRichTextBox : System.Windows.Controls.RichTextBox
    {
        private const string FONT_FAMILY                   = "Amazon Ember";
        private const string FONT_FAMILY_TITLE             = "Amazon Ember";
        private const string TEXT_CELL_FOREGROUND          = "#000000";
        private const string NAME_CELL_FOREGROUND          = "#FF333333";
        private const string NAME_AND_TIME_CELL_FOREGROUND = "#FF333333";
        private const string CURRENTUSER_FOREGROUND        = "#000000";
        private const string OTHERUSER_FOREGROUND          = "#000000";
        private const string TIME_CELL_FOREGROUND          = "#FF333333";
        private const string DATE_TITLE_FOREGROUND         = "Amazon Ember";

        private const string MESSAGE_BORDERBRUSH = "#FFE0EBFD";

        /// <summary>
        /// Among these styling constants, the font family, the time foreground, the other-user and
        /// current-user foregrounds, the name-and-time foreground, the jump highlight and the
        /// search header colours are the ones read further down; own and other message bubbles take
        /// their backgrounds from the shared resource brushes instead.
        /// </summary>
        private const string OWN_MESSAGE_MESSAGE_CELL_BACKGROUND = "#FFC6E2F6";
        private const string JUMP_MESSAGE_RESULT_BACKGROUND      = "#FFFF00";
        private const string SELECTION_BRUSH                     = "#FF3399FF";

        private const string TAG_ATTACHMENT = "Attachment";
        private const string TAG_TIME       = "Time";
        private const string TAG_NAME       = "NAME";
        private const string TAG_MESSAGE    = "MESSAGE";

        /// <summary>
        /// CreateNewTableRowTwo compares a message's DisplayState against these two strings: an
        /// exact match on SENDING_STATUS starts the waiting animations, and a state that contains
        /// SENT_STATUS gets the plain "sent at" tooltip.
        /// </summary>
        private const string SENDING_STATUS = "Sending...";
        private const string SENT_STATUS    = "Sent";

	    private const string SEARCHING_HEADER_BACKGROUND = "#F2F2F2";
        private const string SEARCHING_HEADER_FOREGROUND = "#333333";

        /// <summary>
        /// Upper bounds for an image attachment preview; MAX_IMAGE_WIDTH is also the default and
        /// the largest width of the figure that holds it, and MAX_IMAGE_HEIGHT is the button height
        /// while the preview is still loading.
        /// </summary>
        private const double MAX_IMAGE_WIDTH  = 200;
        private const double MAX_IMAGE_HEIGHT = 120;
	    /// <summary>
	    /// Despite its name, this value is used only as the left and right padding of the date
	    /// divider cell.
	    /// </summary>
	    private const double MAX_FILE_HEIGHT  = 20;

        private const double NAME_DATE_FONT_SIZE               = 11;
        private const double TIME_TITLE_FONT_SIZE              = 13;
	    private const double SEARCH_HEADER_LEFT_RIGHT_MARGIN   = 10;
        /// <summary>
        /// Minimum height of a message bubble, so short single-line messages still get a bubble of
        /// uniform height.
        /// </summary>
        private const double STANDARD_SINGLE_BUBBLE_HEIGHT     = 26;

        private const double SCROLL_TO_VERTICAL_OFFSET = 67;


        /// <summary>
        /// Set while the left button is held down during a drag, so focus is given back to the
        /// nested boxes only once per drag and the rows are processed only once on release.
        /// </summary>
        private bool mouseFlag = false;
        /// <summary>
        /// Id of the message to highlight after a jump; CreateNewTableRowThree clears it once it
        /// has highlighted the matching message.
        /// </summary>
        private string jumpResultMessageId;

        /// <summary>
        /// Private copy of the scroll-to-bottom request, set by the dependency property callback
        /// and by every collection change, and cleared once UpdateScrollState has scrolled.
        /// </summary>
        private bool shouldScrollToBottom;
        /// <summary>
        /// Nearest ScrollViewer among the visual parents, found lazily by UpdateScrollState; it
        /// stays null until the first collection change, so every handler that scrolls checks it
        /// first.
        /// </summary>
        private ScrollViewer scrollViewer;
        private bool IsJumping;
        /// <summary>
        /// True only between Loaded and Unloaded; scrollViewer_ScrollChanged ignores scroll changes
        /// while it is false.
        /// </summary>
        private bool IsThisLoaded;

        public static readonly DependencyProperty MessageFontSizeProperty = DependencyProperty.Register("MessageFontSize", typeof(string), typeof(ConversationRichTextBox));
		public static readonly DependencyProperty MessageTimeStampProperty = DependencyProperty.Register("MessageTimeStamp", typeof(string), typeof(ConversationRichTextBox));
		public static readonly DependencyProperty MessageDateStampProperty = DependencyProperty.Register("MessageDateStamp", typeof(string), typeof(ConversationRichTextBox));
        /// <summary>
        /// Static and overwritten by each content row that is built, so it only tells whether the
        /// last message turned into a row belongs to the current user.
        /// </summary>
        public static bool isCurrentUserMessage = false;

        /// <summary>
        /// Each constructor stores its instance here, so this field refers to the most recently
        /// created control.
        /// </summary>
        public static ConversationRichTextBox conversationRichTextBox = null;
        public static bool IsSearching = false;
        public static AbstractMessage CurrentMessage = null;
		/// <summary>
		/// The brush dictionary is loaded once per process and the three bubble brushes below are
		/// shared by every instance.
		/// </summary>
		private static readonly ResourceDictionary resourceDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/RenveDex;component/Resources/Brushes.xaml", UriKind.RelativeOrAbsolute) };
        private static readonly SolidColorBrush selfMessageBorderBrush = (SolidColorBrush)resourceDictionary["DarkAccentHighlightBrush"];
		private static readonly SolidColorBrush otherMessageBorderBrush = (SolidColorBrush)resourceDictionary["GreyBrush"];
        private static readonly SolidColorBrush selectionBrush = (SolidColorBrush)resourceDictionary["DarkerAccentHighlightBrush"];

        /// <summary>
        /// Read again on each access, so ownership checks follow whatever user the UserManager
        /// currently returns.
        /// </summary>
        private Profile CurrentUser
        {
            get
            {
                return UserManager.Instance.GetUser();
            }
        }

        public string MessageFontSize
        {
            get { return (string)GetValue(MessageFontSizeProperty); }
            set { SetValue(MessageFontSizeProperty, value); }
        }
        public string MessageTimeStamp
        {
            get { return (string)GetValue(MessageTimeStampProperty); }
            set { SetValue(MessageTimeStampProperty, value); }
        }
		public string MessageDateStamp
		{
			get { return (string)GetValue(MessageDateStampProperty); }
			set { SetValue(MessageDateStampProperty, value); }
		}

        /// <summary>
        /// The message text size actually comes from the binding to UIHelper.Instance in
        /// CreateNewTableRowThree.
        /// </summary>
        public double MESSAGE_FONT_SIZE = 22;

        /// <summary>
        /// Models in the order their rows were appended; the date-divider check compares against
        /// the last entry, and copy looks up messages here by their tag.
        /// </summary>
        private List<AbstractMessage> Messages = new List<AbstractMessage>();
        /// <summary>
        /// Nested message boxes whose focus was turned off after a selection drag; they are made
        /// focusable again when the next drag starts.
        /// </summary>
        private List<RichTextBox> rtbs = new List<RichTextBox>();
		/// <summary>
		/// True when the scroll viewer was not at the bottom the last time UpdateScrollState ran;
		/// reset to false on Loaded.
		/// </summary>
		public bool LocalNotToBottom = true;
        /// <summary>
        /// The single row group of the current table; OnRowsPropertyChanged replaces it, and all
        /// row lookups, inserts and removals work on it.
        /// </summary>
        private TableRowGroup group = new TableRowGroup();
        /// <summary>
        /// Together with IsLoadingMessageProgressRingDisplay this counts arrivals at the bottom
        /// during a jump, so the "after" paging command is held back for the first two.
        /// </summary>
        private bool IsFirstTimeJump = true;
        private bool IsLoadingMessageProgressRingDisplay = true;

        /// <summary>
        /// Registers the copy command with custom text building, the load and unload hooks that
        /// manage event subscriptions, and the mouse handlers that coordinate selection with the
        /// nested message boxes.
        /// </summary>
        public ConversationRichTextBox()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, OnCanExecuteCopy));
            Loaded += new RoutedEventHandler(ConversationRichTextBox_Loaded);
            Unloaded += new RoutedEventHandler(ConversationRichTextBox_Unloaded);
            MouseMove += new MouseEventHandler(ConversationRichTextBox_MouseMove);
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ConversationRichTextBox_PreviewMouseLeftButtonDown);

            conversationRichTextBox = this;
        }


        /// <summary>
        /// Collapses any existing selection to its end before a new click, so the old highlight is
        /// dropped and the click starts a fresh selection.
        /// </summary>
        private void ConversationRichTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Selection.Select(Selection.End, Selection.End);
        }
        /// <summary>
        /// While the left button is held, focus is given back once per drag to the nested boxes
        /// switched off by the previous drag. On the first move after release, each cell of the
        /// selected rows that are not tagged "Name" or "Date" has its nested RichTextBox made
        /// non-focusable and remembered, so a later click cannot move keyboard focus into those
        /// bubbles and drop the outer selection.
        /// </summary>
        private void ConversationRichTextBox_MouseMove(object sender, MouseEventArgs e)
        {
            var richTextBox = sender as RichTextBox;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //Current Selected Text section
                var currentSelection = FlowDocumentHelper.WalkTextRange<TableRow>(richTextBox.Document, richTextBox.Selection.Start, richTextBox.Selection.End);

                // The mouseFlag check limits this to the first move of a drag, so the list is
                // walked once and then emptied.
                if (rtbs.Count > 0 && mouseFlag ==false)
                {
                    for (int i = 0; i < rtbs.Count; i++)
                    {
                        rtbs[i].Focusable = true;
                    }
                    rtbs.Clear();
                }

                mouseFlag = true;

            }

            if (e.LeftButton == MouseButtonState.Released)
            {
                if (mouseFlag == true)
                {
                    mouseFlag = false;

                    var list = FlowDocumentHelper.WalkTextRange<TableRow>(richTextBox.Document, richTextBox.Selection.Start, richTextBox.Selection.End);

                    foreach (TableRow r in list)
                    {
                        if (list.Count() >= 1)
                        {
                            // A selection collapsed to one point selects nothing, so no nested box
                            // needs to lose focus.
                            if (richTextBox.Selection.Start == richTextBox.Selection.End)
                            {
                                return;
                            }

                            // Date and name header rows have no nested RichTextBox to handle;
                            // content, search header and separator rows do pass this test.
                            if (r.Tag.Equals("Name") == false && r.Tag.Equals("Date") == false)
                            {
                                foreach (TableCell row in r.Cells)
                                {
                                    RichTextBox rtbChild = row.FindChildren<RichTextBox>().FirstOrDefault();

                                    if (rtbChild != null)
                                    {

                                        RichTextBox rtb = rtbChild;
                                        rtb.Focusable = false;
                                        rtbs.Add(rtb);
                                    }
                                }
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Subscribes to the scroll, search and jump events while the control is in the tree, and
        /// resets the mouse, jump and loading state so a reloaded control starts from its defaults.
        /// </summary>
        void ConversationRichTextBox_Loaded(object sender, RoutedEventArgs e)
		{
            EventManager.Instance.Register<RenveDex.Events.ScrollToMessageEvent>(this, (arg) =>
            {
                Table tRoot = this.Document.Blocks.FirstBlock as Table;

                if (tRoot != null)
                {
                    // Rows are matched by the tag CreateNewTableRowThree gives to content rows, so
                    // UniqueId must be a message's ClientUUID, or its Id when it has no
                    // ClientUUID.
                    TableRow r = tRoot.RowGroups.FirstOrDefault().Rows.FirstOrDefault(x => ((string) x.Tag) == arg.UniqueId);

                    if (r != null && scrollViewer != null)
                    {
                        // Scrolls so that the end of the matched row sits 67 units below the top
                        // of the view, using its character position inside this control as the
                        // offset; for example, a row ending at 1067 scrolls to 1000.
                        Rect rect = r.ContentEnd.GetCharacterRect(LogicalDirection.Forward);

                        double scrollUp = 67;
                        scrollViewer.ScrollToVerticalOffset(rect.Bottom - scrollUp);
                    }
                }
            });

            EventManager.Instance.Register<RenveDex.Events.NoMessageAfterEvent>(this, (arg) =>
            {
                if (scrollViewer != null)
                {
                    // Stopping 10 units above the end keeps the offset from equalling
                    // ScrollableHeight, so scrollViewer_ScrollChanged does not treat it as
                    // reaching the bottom and start another load.
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight - 10);
                }
            });

            EventManager.Instance.Register<RenveDex.Events.ScrollToOffset>(this, (arg) =>
            {
                Table tRoot = this.Document.Blocks.FirstBlock as Table;

                if (tRoot != null)
                {
                    TableRow r = tRoot.RowGroups.FirstOrDefault().Rows.FirstOrDefault(x => ((string)x.Tag) == arg.UniqueId);

                    // When no row matches, IndexOf returns -1 and nothing scrolls; index 0 is
                    // skipped as well, because it has no row before it.
                    int index = group.Rows.IndexOf(r);

                    if (index > 0)
                    {
                        // The row before a content row is normally its "Name" header, so the top
                        // of that header is aligned with the top of the view and the whole message
                        // shows.
                        TableRow row = group.Rows[index - 1];

                        if (row != null && scrollViewer != null)
                        {
                            Rect rect = row.ContentStart.GetCharacterRect(LogicalDirection.Forward);
                            scrollViewer.ScrollToVerticalOffset(rect.Top);
                        }
                        
                    }
                }
            });

            EventManager.Instance.Register<RenveDex.Events.IsSearchingEvent>(this, (arg) =>
            {
                // Only the event turns search mode on here; OnRowsChanged sets the flag again for
                // each added message from the current search view model.
                IsSearching = true;
            });

            EventManager.Instance.Register<RenveDex.Events.MessageJumpEvent>(this, (arg) =>
            {
                // Stored so that the row built next for this message id is highlighted.
                this.JumpResultMessageId = arg.MessageId;
            });

           
            //Mouse parameters
            rtbs.Clear();
            mouseFlag = false;

            //Message variables
            CurrentMessage = null;
            // Sent after CurrentMessage is reset, so listeners refresh their search state against
            // an empty current message.
            EventManager.Instance.Send(new RenveDex.Events.RefreshSearchMessageEvent());
            LocalNotToBottom = false;

			EventManager.Instance.Register<RenveDex.Events.ScrollToHomeEvent>(this, (arg) =>
			{
				if (scrollViewer != null)
				{
					scrollViewer.ScrollToHome();
				}
			});

            Margin = new Thickness(0, 0, 0, 0);

            //Reset Jump variables to defaults
            IsFirstTimeJump = true;
            IsJumping = false;
            IsLoadingMessageProgressRingDisplay = true;
            IsThisLoaded = true;
        }

        /// <summary>
        /// Clears the pending jump target, stops scrollViewer_ScrollChanged from issuing commands,
        /// and removes the listed event subscriptions for this instance.
        /// </summary>
        void ConversationRichTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            JumpResultMessageId = null;
            IsThisLoaded = false;

            EventManager.Instance.Unregister<RenveDex.Events.ScrollToMessageEvent>(this);
            EventManager.Instance.Unregister<RenveDex.Events.RefreshSearchMessageEvent>(this);
            EventManager.Instance.Unregister<RenveDex.Events.ScrollToOffset>(this);
            EventManager.Instance.Unregister<RenveDex.Events.IsSearchingEvent>(this);
            EventManager.Instance.Unregister<RenveDex.Events.MessageJumpEvent>(this);
        }

        public string JumpResultMessageId
        {
            get { return this.jumpResultMessageId; }
            set { this.jumpResultMessageId = value; }
        }

        /// <summary>
        /// The same handler serves the outer control and each nested message box, so the sender is
        /// tried as this control type first and as a plain RichTextBox next. Copy is offered only
        /// when that box is enabled and its selection is not empty.
        /// </summary>
        private void OnCanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            dynamic richTextBox = sender as ConversationRichTextBox;

            if (richTextBox == null)
            {
                richTextBox = sender as RichTextBox;
            }

            e.CanExecute = richTextBox.IsEnabled && !richTextBox.Selection.IsEmpty;
        }


        /// <summary>
        /// Builds the text from the sender's own selection, which may be a nested message box, and
        /// marks the command handled so the default copy behaviour does not run too.
        /// </summary>
        private void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            dynamic richTextBox = sender as ConversationRichTextBox;
            if (richTextBox == null)
            {
                richTextBox = sender as RichTextBox;
            }
            SystemHelper.CopyToClipboard(this.GetInlineText(richTextBox));
            e.Handled = true;
        }

        /// <summary>
        /// Get and set helpers for the Rows property; a change to it goes through
        /// OnRowsPropertyChanged.
        /// </summary>
        public static object GetRows(ConversationRichTextBox customRichTextBoxTable)
        {
            return customRichTextBoxTable.GetValue(RowsProperty);
        }

        public static void SetRows(ConversationRichTextBox customRichTextBoxTable, object value)
        {
            customRichTextBoxTable.SetValue(RowsProperty, value);
        }

        /// <summary>
        /// The callback casts the owner to this control, so a change of Rows rebuilds that
        /// instance's document.
        /// </summary>
        public static DependencyProperty RowsProperty = DependencyProperty.RegisterAttached("Rows", typeof(object), typeof(ConversationRichTextBox),
                                                                                            new FrameworkPropertyMetadata(new PropertyChangedCallback(
                                                                                                                                  (d, e) => ((ConversationRichTextBox)d).OnRowsPropertyChanged(d, e))));

        /// <summary>
        /// Setting this to true asks for a scroll to the bottom; UpdateScrollState sets it back to
        /// false after scrolling, so the next true is a real change and triggers the callback
        /// again.
        /// </summary>
        public static readonly DependencyProperty ShouldScrollToBottomProperty =
           DependencyProperty.Register("ShouldScrollToBottom", typeof(bool), typeof(ConversationRichTextBox), new PropertyMetadata(false, propertyChangedCallback));

        public bool ShouldScrollToBottom
        {
            get { return (bool)GetValue(ShouldScrollToBottomProperty); }
            set { SetValue(ShouldScrollToBottomProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
           DependencyProperty.Register("Command", typeof(ICommand), typeof(ConversationRichTextBox), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Acts only when the value becomes true: it records the request for the next collection
        /// change and scrolls at once if the scroll viewer has already been found.
        /// </summary>
        private static void propertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //enable scroll
            if ((bool)e.NewValue)
            {
                ((ConversationRichTextBox)d).shouldScrollToBottom = true;

                if (((ConversationRichTextBox)d).scrollViewer != null)
                {
                    ((ConversationRichTextBox)d).scrollViewer.ScrollToBottom();
                }
            }
        }

        /// <summary>
        /// Replaces the whole document body: the message list is emptied, a fresh row group goes
        /// into a new single-column table with no spacing or border, and the previous table is
        /// cleared out of the document. The handler moves from the old collection to the new one,
        /// so only the current source can add rows, and items from any source must be
        /// MessageViewModel instances.
        /// </summary>
        void OnRowsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            this.Messages.Clear();
            this.group = new TableRowGroup();

            var oldValueINotifyCollectionChanged = e.OldValue as INotifyCollectionChanged;
            var newValueINotifyCollectionChanged = e.NewValue as INotifyCollectionChanged;

            // Oldvalue
            if (oldValueINotifyCollectionChanged != null)
            {
                oldValueINotifyCollectionChanged.CollectionChanged -= new NotifyCollectionChangedEventHandler(RowsCollectionChanged);
            }

            // Newvalue
            if (newValueINotifyCollectionChanged != null)
            {
                newValueINotifyCollectionChanged.CollectionChanged += new NotifyCollectionChangedEventHandler(RowsCollectionChanged);
            }

            var table = new Table
            {
                // Specify space between cells.
                CellSpacing = 0,

                // Set special border for the table.
                BorderThickness = new Thickness(0),

                Columns =
                    {
                        new TableColumn { Width = GridLength.Auto }
                    }
            };

            // The table must have at least one row group.
            table.RowGroups.Add(group);

            // Make document read-only.
            ((d as RichTextBox)).IsDocumentEnabled = true;
            ((d as RichTextBox)).IsReadOnly = true;

            // Put table as a document body.


            RichTextBox rt = (d as RichTextBox);
            rt.Document.PagePadding = new Thickness(0);
            rt.BorderThickness = new Thickness(0);

            rt.Document.Blocks.Clear();
            rt.Document.Blocks.Add(table);

            rt.Padding = new Thickness(0, 0, 0, 5);
            // Messages already in the new source are shown at once; later changes come through RowsCollectionChanged.
            if (e.NewValue is IList rows) OnRowsChanged(NotifyCollectionChangedAction.Add, null, rows);

        }

        /// <summary>
        /// Every change counts as a request to follow the newest message; the scroll state is
        /// updated before the rows change.
        /// </summary>
        private void RowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs ce)
        {
            shouldScrollToBottom = true;

            this.UpdateScrollState(this);
            this.OnRowsChanged(ce.Action, ce.OldItems, ce.NewItems);
        }

        /// <summary>
        /// Finds and caches the scroll viewer, attaches the scroll handler, and scrolls to the
        /// bottom only when the view was already at the bottom, so a user reading older messages is
        /// not pulled away.
        /// </summary>
        void UpdateScrollState(DependencyObject d)
        {
            scrollViewer = (scrollViewer == null) ? VisualHelper.FindParentOfType<ScrollViewer>(d) : scrollViewer;

            if (scrollViewer != null)
            {
                // Removing the handler before adding it keeps a single subscription, even though
                // this method runs for every collection change.
                scrollViewer.ScrollChanged -= new ScrollChangedEventHandler(this.scrollViewer_ScrollChanged);
                scrollViewer.ScrollChanged += new ScrollChangedEventHandler(this.scrollViewer_ScrollChanged);

				// Exact comparison: an offset of 599.5 with a ScrollableHeight of 600 counts as
				// not at the bottom.
				LocalNotToBottom = scrollViewer.VerticalOffset != scrollViewer.ScrollableHeight;

                if (LocalNotToBottom == false)
                {
                    if (shouldScrollToBottom == true)
                    {
                        // Both the dependency property and the private flag are cleared after
                        // scrolling, so the request is used once.
                        scrollViewer.ScrollToBottom();
						LocalNotToBottom = false;
						ShouldScrollToBottom = false;
						shouldScrollToBottom = false;
                    }
                    else
                    {
                        // perhaps not initialized yet
                        if (scrollViewer.ScrollableHeight == 0 || Math.Abs(scrollViewer.VerticalOffset - scrollViewer.ScrollableHeight) <= double.Epsilon)
                        {
                            scrollViewer.ScrollToBottom();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns collection changes into table rows; Remove and Replace assume each content row
        /// sits immediately after its "Name" header row.
        /// </summary>
        void OnRowsChanged(NotifyCollectionChangedAction action, IList oldItems, IList newItems)
        {
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // An Add with no new items changes nothing.
                        if (newItems == null)
                        {
                            return;
                        }

                        // Insert the new row object converted to TableRow
                        foreach (MessageViewModel item in newItems)
                        {
                            var new_converter = new SystemDateConverter();

                            AbstractMessage model = item.Model;

                            AppWindowViewModel current = AppWindowViewModel.Instance;

                            if (current != null)
                            {
                                // The jump flag is copied from the application view model for each
                                // message, so scrollViewer_ScrollChanged pages according to the
                                // mode of the latest insert.
                                IsJumping = current.IsJumping;
                            }

                            // Search results are framed by a header before the first message of a
                            // result group and a separator after its last, and they never get date
                            // dividers.
                            if ((current != null && current.CurrentSearchViewModel != null && current.CurrentSearchViewModel.IsSearching))
                            {
                                IsSearching = true;

								if (model.IsFirst)
								{
									AddTableIfNotNull(group, CreateNewTableRowSearchHeader(group.DataContext as AbstractConversationViewModel, model));
								}

                                AddTableIfNotNull(group, CreateNewTableRowTwo(group.DataContext as AbstractConversationViewModel, item));
                                AddTableIfNotNull(group, CreateNewTableRowThree(group.DataContext as AbstractConversationViewModel, item));

								if (model.IsLast)
								{
									AddTableIfNotNull(group, CreateNewTableRowSearchSeperator());
								}
                            }
                            else
                            {
                                IsSearching = false;
                                // Messages that are not chat room messages always count as valid;
                                // a chat room message counts only if its room can be found and is
                                // not a meeting room.
                                bool isChatRoomValid = true;
                                var chatRoomMessage = model as ChatRoomMessage;
                                if (chatRoomMessage != null)
                                {
                                    var chatRoom = ChatRoomManager.Instance.GetRoom(chatRoomMessage);
                                    isChatRoomValid = chatRoom != null && !chatRoom.IsMeetingRoom;
                                }

                                if (isChatRoomValid)
                                {
                                    var lastMessage = Messages.LastOrDefault();
                                    // A date divider is added for the first message, or when the
                                    // new message falls on a later calendar day than the last one
                                    // appended: 23:50 on one day followed by 00:05 the next day
                                    // gets a divider, while an earlier day appended after a later
                                    // one does not.
                                    if (lastMessage == null || model.CreatedAt.Date > lastMessage.CreatedAt.Date)
                                    {
                                        AddTableIfNotNull(group, CreateNewTableRowOne(group.DataContext as AbstractConversationViewModel, model));
                                    }
                                }

                                // The header row is added before the content row, and both are
                                // appended at the end of the group; a row that comes back null is
                                // skipped.
                                AddTableIfNotNull(group, CreateNewTableRowTwo(group.DataContext as AbstractConversationViewModel, item));
                                AddTableIfNotNull(group, CreateNewTableRowThree(group.DataContext as AbstractConversationViewModel, item));
                            }

                            // Every handled model is recorded, even one whose rows were skipped,
                            // so date checks and copy lookups see it.
                            this.Messages.Add(model);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        if (oldItems == null)
                        {
                            return;
                        }

                        // Only the message's header row and its content row are removed; date
                        // dividers and search rows stay.
                        foreach (MessageViewModel messVM in oldItems)
                        {
                            AbstractMessage message = messVM.Model;
                            // Content rows are found by the same tag CreateNewTableRowThree
                            // assigns, so a message that has a ClientUUID is matched by that and
                            // never by its Id.
                            TableRow tr = group.Rows.FirstOrDefault(row => (String)row.Tag == GetMessageTag(message));

                            if (tr != null)
                            {
                                int index = group.Rows.IndexOf(tr);

                                TableRow detailsTr = group.Rows[index - 1]; // NAME
                                group.Rows.Remove(tr);
                                group.Rows.Remove(detailsTr);

                                // The model is removed from Messages only when its row was found.
                                this.Messages.Remove(message);
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
			        {
				        // Only the first old item and the first new item of a replace are handled.
				        if (oldItems == null ||
					        oldItems.Count < 1 ||
					        newItems == null ||
					        newItems.Count < 1)
				        {
					        return;
				        }

				        var oldMessage = (oldItems[0] as MessageViewModel).Model;
				        var newMessage = (newItems[0] as MessageViewModel).Model;

				        // The row is found by the old message's tag, while the rebuilt rows carry
				        // the new message's tag, so a change from ClientUUID to Id is reflected in
				        // later lookups.
				        TableRow tr = group.Rows.FirstOrDefault(row => (String)row.Tag == GetMessageTag(oldMessage));

				        if (tr == null)
				        {
					        return;
				        }
				        // find tr
				        group.Rows[group.Rows.IndexOf(tr) - 1] = CreateNewTableRowTwo(group.DataContext as AbstractConversationViewModel, newItems[0] as MessageViewModel);
				        // IndexOf is called again after the header is swapped; tr is still in the
				        // group at the same position, so the content row is replaced in place.
				        group.Rows[group.Rows.IndexOf(tr)] = CreateNewTableRowThree(group.DataContext as AbstractConversationViewModel, newItems[0] as MessageViewModel);


				        int index = Messages.IndexOf(oldMessage);
				        // The table is already updated at this point; if the old model is not in
				        // Messages, the list is left unchanged.
				        if (index == -1 || index >= Messages.Count)
				        {
					        return;
				        }

				        Messages[index] = newMessage;
			        }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    {
                        // Reset removes every row and model, including date and search rows, so
                        // the next Add starts a fresh conversation view.
                        if (group.Rows != null && group.Rows.Count > 0)
                        {
                            group.Rows.Clear();
                        }

                        if (Messages != null && Messages.Count > 0)
                        {
                            Messages.Clear();
                        }

                        // force visual update to be able to catch upcoming updates.
                        // the delegate is necessary otherwise newly added rows are not considered
                        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, (DispatcherOperationCallback)delegate { return null; }, null);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The row builders return null for a message with no model or no ProfileId, and those rows
        /// are left out.
        /// </summary>
        private void AddTableIfNotNull(TableRowGroup trg, TableRow tr)
        {
            if (tr != null)
            {
                trg.Rows.Add(tr);
            }
        }

        /// <summary>
        /// The same key tags content rows and finds models in Messages: ClientUUID when the message
        /// has one, else Id.
        /// </summary>
        private string GetMessageTag(AbstractMessage message)
        {
            return (message.ClientUUID == null) ? message.Id : message.ClientUUID;
        }

        /// <summary>
        /// Turns arrival at an edge of the scroll range into a paging command. Each branch first
        /// moves the offset 1 or 3 units away from the edge, so the ScrollChanged caused by that
        /// move, and any later small scroll, does not match the same exact-equality test again. The
        /// branches are checked in order, so search paging at the bottom wins over jump paging.
        /// </summary>
        void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

	        // Nothing can page without a Command, while the control is unloaded, or when the
	        // content fits the view without scrolling.
	        if (Command == null || !IsThisLoaded || scrollViewer.ScrollableHeight == 0)
	        {
		        return;
	        }
            
            // In search mode, reaching the bottom asks the command for more results with the
            // "Searching" argument.
            if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight && IsSearching)
            {
		        scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight - 3);
                Command.Execute("Searching");
            }
            else if (scrollViewer.VerticalOffset == 0 && IsJumping)
            {
		        scrollViewer.ScrollToVerticalOffset(3);
                Command.Execute("before");
            }
            else if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight && IsJumping && !IsFirstTimeJump)
            {
		        scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight - 1);
                Command.Execute("after");
            }
            else if (scrollViewer.VerticalOffset == 0 && !IsSearching && !IsJumping)
            {
		        scrollViewer.ScrollToVerticalOffset(3);
                Command.Execute(null);
            }
            else if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight && IsJumping && IsFirstTimeJump)
            {
                if (IsLoadingMessageProgressRingDisplay)
                {
                    IsLoadingMessageProgressRingDisplay = false;
                }
                else
                {
                    IsFirstTimeJump = false;
                }
                
                scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight - 1);
            }
        }

        #region ScrollViewer
        /// <summary>
        /// False when no scroll viewer has been found or the offset is 0, so content at its top
        /// never counts as at the bottom. Otherwise it needs an exact match: offset 600 with
        /// viewport 400 and extent 1000 is true, and offset 599 is false.
        /// </summary>
        public bool IsVerticalScrollBarAtButtom
        {
            get
            {
                ScrollViewer sv = scrollViewer;

                if (sv == null)
                {
                    return false;
                }

                bool atButtom = false;
                Double offset = sv.VerticalOffset;
                Double viewHeight = sv.ViewportHeight;
                Double extentHeight = sv.ExtentHeight;
                if (offset != 0)
                {
                    if (offset + viewHeight == extentHeight)
                    {
                        atButtom = true;
                    }
                    else
                    {
                        atButtom = false;
                    }

                }
                else
                {
                    atButtom = false;
                }
                return atButtom;
            }
        }

        /// <summary>
        /// True always scrolls to the bottom; false scrolls only when the view is already at the
        /// bottom, so a reader further up keeps their place.
        /// </summary>
        public void ChangeTypeIndicator(bool value)
        {
            if (value)
            {
                scrollViewer.ScrollToBottom();
            }
            else
            {
                if (IsVerticalScrollBarAtButtom)
                {
                    scrollViewer.ScrollToBottom();
                }
            }
        }
        #endregion

        #region Create New Row
        /// <summary>
        /// A thin black line in its own row that closes a group of search results; its "Seperator"
        /// tag is neither "Name" nor "Date", so the drag and copy code treat it like a content row.
        /// </summary>
        private TableRow CreateNewTableRowSearchSeperator()
        {
            Grid g = new Grid();

            g.Background = Brushes.Black;
            g.Height = 1.3;

            var uiContainer = new BlockUIContainer();
            uiContainer.Child = g;


			TableCell cell = new TableCell
			{
		        Tag = TAG_NAME,
		        Blocks = { uiContainer },
                FontSize = 12,
                TextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 7, 0, 0)
		    };


		    var tr = new TableRow
		    {
		        Cells = {cell},
		        Tag = "Seperator"
		    };

            return tr;
        }


        /// <summary>
        /// Builds the header row of a group of search results: a 32-wide first column holds the
        /// jump control, the second the sender's name on the left, the third the formatted date on
        /// the right.
        /// </summary>
        private TableRow CreateNewTableRowSearchHeader(AbstractConversationViewModel abstractConversationViewModel, AbstractMessage message)
        {
            var date_converter = new SystemDateConverter();

            var uiContainer = new BlockUIContainer();

            Border headerBorder = new Border();
            headerBorder.Background = new BrushConverter().ConvertFrom(SEARCHING_HEADER_BACKGROUND) as SolidColorBrush;
            headerBorder.BorderBrush = Brushes.Black;
            headerBorder.BorderThickness = new Thickness(0, 1, 0, 0);


            Grid headerGrid = new Grid();
            headerGrid.Margin = new Thickness(SEARCH_HEADER_LEFT_RIGHT_MARGIN, 0, SEARCH_HEADER_LEFT_RIGHT_MARGIN, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(32) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            TextBlock headerName = new TextBlock();
            headerName.VerticalAlignment = VerticalAlignment.Center;
            headerName.HorizontalAlignment = HorizontalAlignment.Left;

            headerName.FontFamily = new FontFamily(FONT_FAMILY);

            headerName.FontSize = 14;
            headerName.Margin = new Thickness(SEARCH_HEADER_LEFT_RIGHT_MARGIN, 0, 0, 0);
            headerName.Foreground = new BrushConverter().ConvertFrom(SEARCHING_HEADER_FOREGROUND) as SolidColorBrush;

            headerName.Text = message.DisplayName;

            string formatted_date = date_converter.Convert(message.CreatedAt, typeof(string), null, null) as string;
            TextBlock headerDateItem = new TextBlock();
            headerDateItem.Text = formatted_date;
            headerDateItem.VerticalAlignment = VerticalAlignment.Center;
            headerDateItem.HorizontalAlignment = HorizontalAlignment.Right;
            headerDateItem.FontFamily = new FontFamily(FONT_FAMILY);
            headerDateItem.FontSize = 14;
            headerDateItem.Foreground = new BrushConverter().ConvertFrom(SEARCHING_HEADER_FOREGROUND) as SolidColorBrush;
            headerDateItem.Margin = new Thickness(0, 0, SEARCH_HEADER_LEFT_RIGHT_MARGIN - 4, 0);

            Grid.SetColumn(headerName, 1);
            Grid.SetColumn(headerDateItem, 2);

            // The button is drawn fully transparent; its image is painted by the parent border's
            // background, which the mouse handlers below swap for the hover and pressed images.
            var topButton = new Button();
            ImageBrush topButtonBrush = new ImageBrush();
            topButtonBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/RenveDex;component/Images/message_room_join.png", UriKind.RelativeOrAbsolute));
            // Tag and CommandParameter let a handler reach the message and the button that was
            // clicked.
            topButton.ToolTip = new ToolTip { Content = Properties.Resources.Label_Jump_to_this_message };
            topButton.Width = 28;
            topButton.Height = 28;
            topButton.BorderThickness = new Thickness(0);
            topButton.VerticalAlignment = VerticalAlignment.Center;
            topButton.HorizontalAlignment = HorizontalAlignment.Left;
            topButton.Tag = message;
			topButton.CommandParameter = topButton;
			topButton.MouseEnter += (sender, e) =>
			{
				((Border)(sender as Button).Parent).Background = new ImageBrush() { ImageSource = new BitmapImage(new Uri("pack://application:,,,/RenveDex;component/Images/message_room_join_hover.png", UriKind.RelativeOrAbsolute)) };
			};

			topButton.MouseLeave += (sender, e) =>
			{
				((Border)(sender as Button).Parent).Background = new ImageBrush() { ImageSource = new BitmapImage(new Uri("pack://application:,,,/RenveDex;component/Images/message_room_join.png", UriKind.RelativeOrAbsolute)) };
			};

			topButton.PreviewMouseLeftButtonDown += (sender, e) =>
			{
				((Border)(sender as Button).Parent).Background = new ImageBrush() { ImageSource = new BitmapImage(new Uri("pack://application:,,,/RenveDex;component/Images/message_room_join_press.png", UriKind.RelativeOrAbsolute)) };
			};
			topButton.Opacity = 0;

			Border buttonBorder = new Border();
            // Both covering borders follow the button's visibility; while they are visible they
            // hide the spinner under them, and when the button is hidden the spinner shows
            // through.
            buttonBorder.SetBinding(Button.VisibilityProperty, new Binding("Visibility") { Source = topButton });
            buttonBorder.Child = topButton;
            buttonBorder.Background = topButtonBrush;
            buttonBorder.Width = 25;
            buttonBorder.Height = 25;
            buttonBorder.BorderThickness = new Thickness(0);
            buttonBorder.VerticalAlignment = VerticalAlignment.Center;
            buttonBorder.HorizontalAlignment = HorizontalAlignment.Left;

            Border lexiconDownloadIndicator = new Border();
            lexiconDownloadIndicator.Width = 28;
            lexiconDownloadIndicator.Height = 28;
            lexiconDownloadIndicator.Background = new BrushConverter().ConvertFrom(SEARCHING_HEADER_BACKGROUND) as SolidColorBrush;
            lexiconDownloadIndicator.VerticalAlignment = VerticalAlignment.Center;
            lexiconDownloadIndicator.HorizontalAlignment = HorizontalAlignment.Left;
            lexiconDownloadIndicator.SetBinding(Border.VisibilityProperty, new Binding("Visibility") { Source = topButton });

		    var loadMessages = new Grid
			{
				Width = 28,
				Height = 28,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Left,
			};

			var pr = new ProgressRing()
			{
				IsActive = true,
				Width = 23,
				Height = 23,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center
			};
			// Children are stacked in add order, so the button border is drawn on top of the
			// opaque cover, which is drawn on top of the progress ring.
			loadMessages.Children.Add(pr);
			loadMessages.Children.Add(lexiconDownloadIndicator);
			loadMessages.Children.Add(buttonBorder);

            loadMessages.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(loadMessages, 0);

            headerGrid.Children.Add(headerName);
            headerGrid.Children.Add(headerDateItem);
            headerGrid.Children.Add(loadMessages);
            headerBorder.Child = headerGrid;
            uiContainer.Child = headerBorder;

		    TableCell cell = new TableCell
		    {
		        Tag = TAG_NAME,
		        Blocks = { uiContainer },
                FontFamily = new FontFamily(FONT_FAMILY),
                FontSize = 12,
                TextAlignment = TextAlignment.Center,
		    };

		    // Headers after the first get 7 units of top padding to separate them from the group
		    // above.
		    if (group.Rows.Count > 0)
		    {
		        cell.Padding = new Thickness(0, 7, 0, 0);
		    }

		    var tr = new TableRow
		    {
		        Cells = {cell},
                Tag = "Search"
		    };

            return tr;
        }

        /// <summary>
        /// Builds the date divider row: the formatted date is centred in the middle auto column
        /// between two star columns, and its font size follows UIHelper's MessageDateStamp.
        /// </summary>
        private TableRow CreateNewTableRowOne(AbstractConversationViewModel viewModel, AbstractMessage message, bool needChangeBackground = false)
        {
            var date_converter = new SystemDateConverter();

            string formatted_date = date_converter.Convert(message.CreatedAt, typeof(string), null, null) as string;

            var stateForDisplay = string.Empty;

            if (message is ChatRoomMessage)
            {
                stateForDisplay = (message as ChatRoomMessage).StateForDisplay;
            }
            else if (message is TextMessage)
            {
                stateForDisplay = (message as TextMessage).StateForDisplay;
            }

            Paragraph p = new Paragraph();
            p.Inlines.Add(new Run(formatted_date));
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            TextBlock dateTitle = new TextBlock();
            dateTitle.Name = "tbTime";
            dateTitle.FontFamily = new FontFamily(FONT_FAMILY);
            dateTitle.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            dateTitle.FontWeight = new FontWeight();
            dateTitle.SetBinding(TextBlock.FontSizeProperty, new Binding()
                                                                {
                                                                    Path = new PropertyPath("MessageDateStamp"),
                                                                    Source = UIHelper.Instance,
                                                                });
            dateTitle.Foreground = Brush(TIME_CELL_FOREGROUND);
            dateTitle.TextAlignment = TextAlignment.Center;
            dateTitle.Text = formatted_date;
            dateTitle.Margin = new Thickness(SEARCH_HEADER_LEFT_RIGHT_MARGIN, 9, SEARCH_HEADER_LEFT_RIGHT_MARGIN, 0);

            Grid.SetColumn(dateTitle, 1);

            grid.Children.Add(dateTitle);

            BlockUIContainer uiContainer = new BlockUIContainer(grid);
            uiContainer.Child = grid;


			var cell = new TableCell
			{
		        Tag = TAG_NAME,
		        Blocks = { uiContainer },
                FontFamily = new FontFamily(FONT_FAMILY),
                FontSize = 12,
                TextAlignment = TextAlignment.Center,
                Padding = new Thickness(MAX_FILE_HEIGHT, 8, MAX_FILE_HEIGHT, 0),
			};

		    // The "Date" tag lets the drag and copy code tell this row apart from message rows.
		    var tr = new TableRow
		    {
		        Cells = {cell},
                Tag = "Date"
		    };

            return tr;
        }

	    /// <summary>
	    /// CreateNewTableRowThree sets this to true every time it starts building a row.
	    /// </summary>
	    public bool IsFirstMention { get; set; }

        /// <summary>
        /// Builds the header row above a message: the sender's name on the left, and on the right a
        /// waiting spinner, a live status text and the short time. Returns null when there is no
        /// model or ProfileId, which drops the whole message from Add, since the content builder
        /// has the same check.
        /// </summary>
        private TableRow CreateNewTableRowTwo(AbstractConversationViewModel viewModel, MessageViewModel messageVM, bool needChangeBackground = false)
        {
            var message = messageVM.Model;

            if (message == null || message.ProfileId == null)
            {
                return null;
            }

            // A message is the user's own when its ProfileId equals the current user's Id; with no
            // current user it never is.
            bool isMyMessage = CurrentUser != null && CurrentUser.Id == message.ProfileId;
            Brush foreground = Brush(OTHERUSER_FOREGROUND);

            if ((CurrentUser != null && CurrentUser.FullName != null) && isMyMessage)
            {
                foreground = Brush(CURRENTUSER_FOREGROUND);
            }
            else
            {
                foreground = Brush(OTHERUSER_FOREGROUND);
            }


            var date_converter = new SystemDateConverter();
            string formatted_date = date_converter.Convert(message.CreatedAt, typeof(string), null, null) as string;
            // This is a snapshot of the state when the row is built; the status text below is
            // bound to DisplayState and updates, while the tooltip and the sending animation keep
            // this value until the row is rebuilt by a Replace.
            string state = messageVM.DisplayState;
            Grid headerGrid = new Grid();
            //table header
            headerGrid.Name = "headerGrid";
            headerGrid.DataContext = messageVM;
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.SetValue(TextElement.ForegroundProperty, new BrushConverter().ConvertFrom(NAME_AND_TIME_CELL_FOREGROUND));
            // Name, status and time take their font size from UIHelper's MessageTimeStamp through
            // the grid's inherited text size.
            headerGrid.SetBinding(TextElement.FontSizeProperty, new Binding()
            {
                Path = new PropertyPath("MessageTimeStamp"),
                Source = UIHelper.Instance,
            });

            TextBlock headerName = new TextBlock();
            headerName.Name = "tbName";
            headerName.HorizontalAlignment = HorizontalAlignment.Left;
            headerName.VerticalAlignment = VerticalAlignment.Center;
			// Own messages show the localized "Me" label instead of the profile's full name.
			headerName.Text = isMyMessage ? Properties.Resources.ConversationRichTextBox_CreateNewTableRowTwo_Me : message.ProfileFullName;

			headerName.TextTrimming = TextTrimming.CharacterEllipsis;

            StackPanel headerNameTimeItem = new StackPanel();
            headerNameTimeItem.Orientation = Orientation.Horizontal;
            headerNameTimeItem.HorizontalAlignment = HorizontalAlignment.Right;

            Grid.SetColumn(headerNameTimeItem, 1);

			ProgressRing wait = new ProgressRing
            {
                IsActive = true,
                MinWidth = 14,
                MinHeight = 14,
                Width = 14,
                Height = 14,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
                Visibility = Visibility.Hidden
            };

            TextBlock headerStatus = new TextBlock();
            headerStatus.Name = "tbState";
            headerStatus.VerticalAlignment = VerticalAlignment.Center;
            headerStatus.TextTrimming = TextTrimming.CharacterEllipsis;
            headerStatus.Margin = new Thickness(2, 0, 2, 0);
            headerStatus.Foreground = TextElement.GetForeground(headerGrid);
            headerStatus.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("DisplayState"), Source = messageVM });

            TextBlock headerTimeItem = new TextBlock();
            headerTimeItem.Name = "tbTime";
            // The "t" format is the current culture's short time pattern.
            headerTimeItem.Text = message.CreatedAt.ToString("t");
            headerTimeItem.HorizontalAlignment = HorizontalAlignment.Right;
            headerTimeItem.VerticalAlignment = VerticalAlignment.Center;
            headerTimeItem.TextTrimming = TextTrimming.CharacterEllipsis;

            var headerButtonToolTip = new ToolTip();
            TextBlock headerButtonToolTipContent = new TextBlock();
            // Any state other than a sent one is named in the tooltip with its dots removed, so
            // "Sending..." appears as "Sending".
            if (!String.IsNullOrEmpty(state) && !state.Contains(SENT_STATUS))
            {
                string stateforTT = state.Replace(".", string.Empty);
                headerButtonToolTipContent.Text = string.Format(RenveDex.Properties.Resources.ConversationRichTextBox_CreateNewTableRowTwo__0___Sent__1__at__2_, stateforTT, formatted_date, message.CreatedAt.ToString("t"));
            }
            else
            {
                headerButtonToolTipContent.Text = string.Format(Properties.Resources.ConversationRichTextBox_CreateNewTableRowTwo_Sent__0__at__1_, formatted_date, message.CreatedAt.ToString("t"));
            }
            headerButtonToolTip.Content = headerButtonToolTipContent;
            headerNameTimeItem.ToolTip = headerButtonToolTip;
            //End Calc Name

            if (!string.IsNullOrEmpty(state) && state.Equals(SENDING_STATUS))
            {
                AnimationHelper.GenerateVisibilityAnimation(wait);
                AnimationHelper.GenerateOpacityAnimation(headerTimeItem);
            }

            headerNameTimeItem.Children.Add(wait);
            headerNameTimeItem.Children.Add(headerStatus);
            headerNameTimeItem.Children.Add(headerTimeItem);


            headerGrid.Children.Add(headerName);
            headerGrid.Children.Add(headerNameTimeItem);

            var nameBlockUIContainer = new BlockUIContainer();
			nameBlockUIContainer.Child = headerGrid;

			TableCell cell = new TableCell
			{
		        Tag = TAG_NAME,
		        Blocks = { nameBlockUIContainer },
                FontFamily = new FontFamily(FONT_FAMILY),
                Foreground = foreground,
                TextAlignment = TextAlignment.Right,
                Padding = new Thickness(23, 8, 25, 0)
		    };

            // The "Name" tag marks the header that Remove and Replace expect to find just before
            // each content row.
            var tr = new TableRow
            {
                Cells = { cell },
                Tag = "Name"
            };

            return tr;
        }

    /// <summary>
    /// Builds the content row of a message: an optional attachment figure and the parsed message
    /// text in a read-only RichTextBox inside a rounded bubble. Text parsing runs in the background
    /// and fills the paragraph later on the UI thread, so the row shows a spinner until then. The
    /// row is tagged with GetMessageTag, which Remove, Replace, the scroll events and copy all
    /// depend on.
    /// </summary>
    private TableRow CreateNewTableRowThree(AbstractConversationViewModel viewModel, MessageViewModel messageVM, bool needChangeBackground = false)
    {
      var message = messageVM.Model;
      this.IsFirstMention = true;
      if (message == null || message.ProfileId == null)
      {
        LogManager.Instance.LogWarning("CreateNewTableRowThree was given a null param for message or message.Profile");
        return null;
      }

      bool isMyMessage = CurrentUser != null && CurrentUser.Id == message.ProfileId;

      // The static CurrentMessage ends up holding the last search result message turned into a
      // row.
      if (message.IsResult)
      {
          CurrentMessage = message;
      }

      if (isMyMessage)
      {
          ConversationRichTextBox.isCurrentUserMessage = true;
      }
      else
      {
          ConversationRichTextBox.isCurrentUserMessage = false;
      }

      Paragraph par = new Paragraph();

			ProgressRing urlWait = new ProgressRing
			{
				Name = "urlWait",
				IsActive = true,
				Width = 18,
				Height = 18,
				HorizontalAlignment = HorizontalAlignment.Right,
						VerticalAlignment = VerticalAlignment.Center,
						Visibility = Visibility.Hidden,
				Margin = new Thickness(0, -1, 2, 0)
			};

			Image military = new Image
			{
				MaxHeight = MAX_IMAGE_HEIGHT,
				MaxWidth = MAX_IMAGE_WIDTH,
				Stretch = Stretch.Uniform
			};

			// Image attachments bind their preview through BitmapConverter; other attachments that
			// have no Url yet show the small waiting spinner.
			if (message.Attachment != null)
			{
        if (message.Attachment.IsImage)
        {
          var convertBinding = new Binding
          {
            Converter = new BitmapConverter(),
            Path = new PropertyPath("AttachmentPreview"),
            Source = messageVM
          };

          BindingOperations.SetBinding(military, Image.SourceProperty, convertBinding);
        }


				if (!message.Attachment.IsImage && message.Attachment.Url == null)
				{
					urlWait.Visibility = Visibility.Visible;
				}
			}

			Setter BorderBrush = new Setter
			{
				Property = Border.BorderBrushProperty,
				Value =
					new BrushConverter().ConvertFromString("#0066CC") as
					SolidColorBrush
			};

			Setter ButtonMargin = new Setter { Property = Button.MarginProperty, Value = new Thickness(0, 0, 0, 0) };

			Setter BorderHRed = new Setter
			{
				Property = Border.BorderBrushProperty,
				Value = Brushes.Red
			};

			Setter ImageContent = new Setter { Property = Button.ContentProperty, Value = military };


			// The style puts the image in as button content by default; while AttachmentPreview is
			// null the DataTrigger shows a 30-unit spinner at full preview height instead, and a
			// mouse-over turns the border red.
			Trigger Mouse = new Trigger { Property = Border.IsMouseOverProperty, Value = true };
			Mouse.Setters.Add(BorderHRed);

			var downloadTrigger = new DataTrigger
			{
        Binding = new Binding { Source = messageVM, Path = new PropertyPath("AttachmentPreview") },
				Value = null
			};

			downloadTrigger.Setters.Add(new Setter
			{
				Property = Button.ContentProperty,
				Value =
					new ProgressRing
					{
						IsActive = true,
						Width = 30,
						Height = 30,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center
					}
			});

			downloadTrigger.Setters.Add(new Setter
			{
				Property = Border.HeightProperty,
				Value = MAX_IMAGE_HEIGHT
			});

            Button imgBtn = new Button
            {
                Name = "imgBtn",
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(2),
                Background = Brushes.White,
                Cursor = System.Windows.Input.Cursors.Hand,
                Command = viewModel != null ? viewModel.ViewImageCommand : null,
                CommandParameter = message.Attachment,
                Style = new Style
                {
                    Setters = { BorderBrush, ButtonMargin, ImageContent },
                    Triggers = { Mouse,  downloadTrigger }
                }
            };

            // Users without the attachments permission get a hidden button, and then, as tested
            // below, no attachment figure unless the waiting spinner is showing.
            if (CurrentUser != null && !CurrentUser.IsPermissionEnabled(PermissionEnum.Attachments))
            {
                imgBtn.Visibility = Visibility.Hidden;
            }

            BlockUIContainer bc = null;
			if (message.Attachment != null && message.Attachment.IsImage)
			{
				string file_name = message.Attachment.FileName;
				// Only the part after the last backslash is kept, so "C:\a\b.png" becomes "b.png";
				// this name goes into the panel's Tag, where GetInlineText reads it back when
				// copying.
				if (!string.IsNullOrEmpty(file_name) && file_name.Contains('\\'))
				{
					string[] file_splitter = file_name.Split('\\');
					file_name = file_splitter[file_splitter.Length - 1];
				}

				bc = new BlockUIContainer(new StackPanel
				{
					DataContext = messageVM,
            Children = { urlWait, imgBtn },
					Margin = new Thickness(0, 1, 0, 1),
					Tag = file_name
				});
			}
			else
			{
				bc = new BlockUIContainer(new StackPanel
				{
					DataContext = messageVM,
            Children = { urlWait },
					Margin = new Thickness(0, 1, 0, 1),
				});
			}

			bc.Margin = new Thickness(0, 0, 0, 0);
			bc.Padding = new Thickness(0, 0, 0, 0);

			var f = new Figure(bc)
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
			};

			// The figure starts at the maximum width; if the image source is already known, its
			// width is used, capped at 200, so a 120-wide image gives a 120-wide figure and a
			// 300-wide one gives 200.
			f.Width = new FigureLength(MAX_IMAGE_WIDTH);
			if (military.Source != null)
			{
				f.Width = new FigureLength(military.Source.Width); // actual width of image
				if (military.Source.Width > MAX_IMAGE_WIDTH)
				{
					f.Width = new FigureLength(MAX_IMAGE_WIDTH);
				}
			}
			// The figure is anchored to the right edge of the page and centred vertically on the
			// content.
			f.HorizontalAnchor = FigureHorizontalAnchor.PageRight;
			f.VerticalAnchor = FigureVerticalAnchor.ContentCenter;

            if ((message.Attachment != null && message.Attachment.IsImage && imgBtn.Visibility == Visibility.Visible) || urlWait.Visibility == Visibility.Visible)
			{
				par.Inlines.Add(f);
			}

			FlowDocument doc = new FlowDocument();

			List<IMessageNode> nodes = new List<IMessageNode>();

			Task<List<IMessageNode>> task = null;

			// Only chat room and text messages are parsed into display nodes; any other message
			// type shows no text.
			ChatRoomMessage msg = message as ChatRoomMessage;

			if (msg != null)
			{
				task = MessageDisplayHelper.ParseChatRoomMessageAsync(msg);
			}
			else
			{
				TextMessage tmsg = message as TextMessage;
				if (tmsg != null)
				{
					task = MessageDisplayHelper.ParseTextMessageAsync(tmsg);
				}
			}

            if (task != null)
            {
                // The spinner is the first block of the document while the paragraph is the
                // second, so the parsed text appears in place of the spinner once it is removed.
                BlockUIContainer msgLoadingIndicator = new BlockUIContainer(new ProgressRing()
                {
                    IsActive = true,
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(10),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                });

                doc.Blocks.Add(msgLoadingIndicator);

                // The continuation may run off the UI thread, so the document is changed only
                // inside a BeginInvoke through UIRunner.
                task.ContinueWith((Task<List<IMessageNode>> parsedTask) =>
                {
                    UIRunner.Instance.BeginInvoke(new Action(() =>
                    {
                        doc.Blocks.Remove(msgLoadingIndicator);

                        nodes = parsedTask.Result;

                        foreach (var node in nodes)
                        {
                            node.AddToInlines(par.Inlines);
                        }
                    }));
                });
            }


            Grid messageGrid = new Grid();
            messageGrid.Name = "messageGrid";
            messageGrid.DataContext = messageVM;
            messageGrid.VerticalAlignment = VerticalAlignment.Center;
            messageGrid.Margin = new Thickness(0);

            Border messageBorder = new Border();
            //margin from right side
            messageBorder.Margin = new Thickness(6, 0, 5, 2);
            messageBorder.CornerRadius = new CornerRadius(4);
            messageBorder.MinHeight = STANDARD_SINGLE_BUBBLE_HEIGHT;
            messageBorder.Padding = new Thickness(4, 0, 4, 0);
            messageBorder.VerticalAlignment = VerticalAlignment.Center;


            RichTextBox richTextBox = new RichTextBox();
            // Undo is switched off because the box is read-only and never edited.
            richTextBox.IsUndoEnabled = false;
            richTextBox.UndoLimit = 0;
            richTextBox.Name = "m_MessageText";  

            // The bubble handles Copy with the same handlers as the outer control, so copying
            // inside a bubble also goes through GetInlineText.
            richTextBox.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, OnCanExecuteCopy));

            //text bubble setup
            richTextBox.IsDocumentEnabled = true;
            richTextBox.IsReadOnly = true;          
            richTextBox.BorderThickness = new Thickness(0);
            richTextBox.FontFamily = new FontFamily("Amazon Ember");
            richTextBox.Background = Brushes.Transparent;
            richTextBox.SelectionBrush = selectionBrush;
            // Message text size follows UIHelper's MessageFontSize.
            richTextBox.SetBinding(Control.FontSizeProperty, new Binding()
                                                                {
                                                                    Path = new PropertyPath("MessageFontSize"),
                                                                    Source = UIHelper.Instance,
                                                                });
            richTextBox.Padding = new Thickness(0, 4.5, 0, 4.5);
            richTextBox.Margin = new Thickness(1, 0, 0, 0);
            richTextBox.VerticalContentAlignment = VerticalAlignment.Center;


            doc.Blocks.Add(par);
            richTextBox.Document = doc;
            
            richTextBox.Document.PageHeight = 14;

            messageBorder.Child = richTextBox;
            richTextBox.Foreground = Brushes.Black;
            // Own messages get the shared self brush with white text; other messages keep black
            // text on the grey brush.
            if (isMyMessage)
            {
                messageBorder.Background = selfMessageBorderBrush;
                richTextBox.Foreground = Brushes.White;
            }
            else
            {
                messageBorder.Background = otherMessageBorderBrush;
            }

            //message is search result

            if (JumpResultMessageId != null && message.Id != null && message.Id == JumpResultMessageId && IsJumping)
            {
                // When a jump is active and this message is its target, the bubble gets a fresh
                // highlight brush whose colour is animated toward the given RGB colour, which
                // differs for own and other messages.
                var backBrush = new BrushConverter().ConvertFrom(JUMP_MESSAGE_RESULT_BACKGROUND) as SolidColorBrush;

                messageBorder.Background = backBrush;

                if (isMyMessage)
                {
                    AnimationHelper.GenerateBackgroundAnimation(backBrush, Color.FromRgb(198, 226, 246));
                }
                else
                {
                    AnimationHelper.GenerateBackgroundAnimation(backBrush, Color.FromRgb(230, 230, 230));
                }

                // Clearing the id means only the first matching row built after the jump is
                // highlighted.
                JumpResultMessageId = null;
            }

					messageGrid.Children.Add(messageBorder);
					var msgBlockUIContainer = new BlockUIContainer(messageGrid);
					TableCell cell = new TableCell
					{
						Blocks = { msgBlockUIContainer },
            FontFamily = new FontFamily(FONT_FAMILY),
						TextAlignment = System.Windows.TextAlignment.Left,
						Padding = new Thickness(8, 0, 8, 0),
					};

					TableRow cell_content = new TableRow
					{
						Cells = { cell },
						Tag = GetMessageTag(message)
					};

					return cell_content;
        }

        #endregion

        /// <summary>
        /// Parses a colour string into a new brush each time it is called.
        /// </summary>
        private Brush Brush(string code)
        {
            return new BrushConverter().ConvertFromString(code) as Brush;
        }

        /// <summary>
        /// Builds clipboard text from a selection. A selection within at most one row walks the
        /// text pointers and returns plain text, embedded content or the row's formatted message; a
        /// selection across several rows returns one "[MM/dd/yy hh:mm tt] Name: content" line per
        /// message row.
        /// </summary>
        private string GetInlineText(RichTextBox richTextBox)
        {
            StringBuilder inlineText = new StringBuilder();

            SystemDateConverter date_converter = new SystemDateConverter();

            var selectedRange = FlowDocumentHelper.WalkTextRange<TableRow>(richTextBox.Document, richTextBox.Selection.Start, richTextBox.Selection.End);
            var rowCount = selectedRange.Count();

            if (rowCount == 1 || rowCount == 0)
            {
                int cellcounter = 0;
                bool imgFlag = false;
                bool txtFlag = false;
                TextPointer textPointer = richTextBox.Selection.Start;
                Boolean fileFlag = false;
                String fileNameAfter = string.Empty;

                // The walk collects runs of text and embedded content between the selection's
                // ends, and stops once two table cells have been closed.
                while (textPointer != null && textPointer.CompareTo(richTextBox.Selection.End) < 0)
                {
                    TextPointerContext ctx = textPointer.GetPointerContext(LogicalDirection.Forward);
                    switch (ctx)
                    {
                        case TextPointerContext.Text:
                            {
                                inlineText.Append(textPointer.GetTextInRun(LogicalDirection.Forward));
                            }
                            break;
                        case TextPointerContext.ElementEnd:
                            {
                                // At an element end, the forward adjacent element is the one being
                                // closed, so this counts table cells that end inside the
                                // selection.
                                if (textPointer.GetAdjacentElement(LogicalDirection.Forward) is TableCell)
                                {
                                    cellcounter++;
                                }
                            }
                            break;
                        case TextPointerContext.EmbeddedElement:
                            {
                                var embedded = textPointer.GetAdjacentElement(LogicalDirection.Forward);

                                if (embedded is Image)
                                {
                                    // An embedded image contributes its Tag as text.
                                    inlineText.Append((embedded as Image).Tag);

                                    imgFlag = true;
                                }
                                else if (embedded is TextBlock)
                                {
                                    var tb = embedded as TextBlock;

                                    inlineText.Append(tb.Text);

                                    txtFlag = true;
                                }
                                else if (embedded is StackPanel)
                                {
                                    // The attachment panel carries its file name in Tag; it is
                                    // kept and appended after the selected text in the "old file"
                                    // case below.
                                    var sp = (StackPanel)embedded;

                                    if (sp.Tag != null)
                                    {
                                        fileNameAfter = sp.Tag.ToString();
                                        fileFlag = true;
                                    }
                                }
                                else if (embedded is Grid)
                                {
                                    // A grid is the container of a header, a bubble or a date
                                    // divider, so the first selected row's whole message is copied
                                    // in the log format instead of the partial text.
                                    TableRow row = selectedRange.FirstOrDefault();
                                    AbstractMessage message = Messages.Find(m => GetMessageTag(m).Equals(row.Tag));

                                    if (message != null)
                                    {
                                        inlineText.Clear();
                                        string content = message.Content;
                                        if (message.Attachment != null)
                                        {
                                            if (message.IsAttachmentOnly)
                                            {
                                                content = message.Attachment.FileName;
                                            }
                                            else if (!message.IsAttachmentOnly && !String.IsNullOrEmpty(message.Content))
                                            {
                                                // Attachment-only messages copy the file name;
                                                // messages with both copy the file name, a line
                                                // break, then the text, so "a.png" with "hi" becomes
                                                // "a.png\r\nhi".
                                                content = message.Attachment.FileName + "\r\n" + message.Content;
                                            }
                                        }
                                        // MM/dd/yy hh:mm tt gives a two-digit 12-hour time with
                                        // the culture's AM/PM designator.
                                        inlineText.AppendFormat("[{0}] {1}: {2}", message.CreatedAt.ToString("MM/dd/yy hh:mm tt"), message.ProfileFullName, content);
                                    }
                                    return inlineText.ToString();
                                }
                            }
                            break;
                    }
                    textPointer = textPointer.GetNextContextPosition(LogicalDirection.Forward);

                    //Processfing table cell total < 2 (Mention or hyper link)
                    if (cellcounter >= 2)
                    {
                        break;
                    }
                }
                //if table has one cell =>selection text
                if (cellcounter < 2)
                {
                    //embedded tabel cell == user input emoji and etc
                    if (imgFlag || txtFlag)
                    {
                        return inlineText.ToString();
                    }

                    //new file
                    if ((selectedRange.Count()).Equals(0) && !fileFlag)
                    {
                        inlineText.Clear();
                        return inlineText.Append(richTextBox.Selection.Text).ToString();
                    }

                    //old file
                    if ((selectedRange.Count()).Equals(0) && fileFlag)
                    {
                        inlineText.Clear();
                        return inlineText.Append(richTextBox.Selection.Text).ToString() + fileNameAfter;
                    }

                    // A single content, search or separator row yields the selected text; a
                    // selection covering only "Name" or "Date" rows copies nothing.
                    foreach (TableRow r in selectedRange)
                    {
                        //Copy name message user ID int focus off's case
                        if (r.Tag.Equals("Name") == false && r.Tag.Equals("Date") == false)
                        {
                            inlineText.Clear();
                            return inlineText.Append(richTextBox.Selection.Text).ToString();
                        }
                    }

                    inlineText.Clear();

                    return string.Empty;
                }
                else
                {
                    //Reset StringBuilder
                    inlineText.Clear();
                }
            }

            int counter = 0;

            foreach (TableRow row in selectedRange)
            {
                counter++;
                // Rows with no matching model, such as name, date and search rows, are skipped.
                AbstractMessage message = Messages.Find(m => GetMessageTag(m).Equals(row.Tag));

                if (message != null)
                {
                    ChatRoomMessage chatRoomMessage = message as ChatRoomMessage;

                    // Chat room messages copy their mention-formatted text instead of the raw
                    // content.
                    string content = (chatRoomMessage == null) ?
                                    message.Content :
                                        MessageDisplayHelper.GetMentionFormattedMessage(chatRoomMessage);

                    if (message.Attachment != null)
                    {
                        if (message.IsAttachmentOnly)
                        {
                            content = message.Attachment.FileName;
                        }
                        else if (!message.IsAttachmentOnly && !String.IsNullOrEmpty(message.Content))
                        {
                            content = message.Attachment.FileName + "\r\n" + message.Content;
                        }
                    }

                    inlineText.AppendFormat("[{0}] {1}: {2}", message.CreatedAt.ToString("MM/dd/yy hh:mm tt"), message.ProfileFullName, content);

                    // The counter includes rows that are skipped, so the line break is left out
                    // only when the message row is the last row of the selection.
                    if (counter != rowCount)
                    {
                        inlineText.Append("\r\n");
                    }
                }
            }

            return inlineText.ToString();
        }
    }
}
