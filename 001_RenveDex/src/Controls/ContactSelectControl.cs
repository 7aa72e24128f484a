/*
 * Implements a templated WPF contact picker. Text typed into a rich text box after the last
 * contact chip becomes FilterText. FilterText switches the view from the managed list to the
 * search list and sends a POST search, whose filtered results fill FilterContacts on the UI
 * thread. A click or Enter either sets SelectedContact and sends a close event (Call, Message) or
 * inserts a chip (Room, InviteOthers). SelectedContacts is rebuilt from the chips in the first
 * paragraph, and chosen managed contacts are hidden through IsVisible so the arrow keys skip them.
 * OnApplyTemplate must run first: it fetches the parts, hooks every handler and creates
 * FilterContacts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using System.Collections.ObjectModel;
using RenveDex.Models;
using RenveDex.Managers;
using RenveDex.Helpers;
using System.Windows.Interop;
using System.Windows.Documents;
using RenveDex.Events;
using System.Windows;
using RenveDex.ViewModels;
using System.Windows.Media;
using System.Windows.Input;

namespace RenveDex.Controls
{
    /// <summary>
    /// The template must supply elements with the names held in the PART_ constants.
    /// OnApplyTemplate fetches them by name, and the tab control is fetched the same way through
    /// PART_TabControl.
    /// </summary>
    [TemplatePart(Name = PART_InputRichtTextBox, Type = typeof(RichTextBox))]
    [TemplatePart(Name = PART_Managed, Type = typeof(ListView))]
    [TemplatePart(Name = PART_All, Type = typeof(ListView))]
    [TemplatePart(Name = PART_WaterMarkTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_DeleteButton, Type = typeof(Button))]
    
    public class ContactSelectControl : Control
    {
        #region Constant
        private const string PART_InputRichtTextBox = "InputRichtTextBox";
        private const string PART_TabControl = "m_TabControlPart";
        private const string PART_Managed = "m_Managed";

        private const string PART_All = "m_All";
        private const string PART_WaterMarkTextBox = "WaterMarkTextBox";
        
        private const string PART_DeleteButton = "m_DeleteButton";
        
        /// <summary>
        /// Hex colour string parsed by BrushConverter for the background of each contact chip built
        /// in AddContactToInputBox.
        /// </summary>
        private const string TEXT_BACKGROUND_COLOR = "#D3E6FB";
        #endregion

        #region member data
        /// <summary>
        /// All part references stay null until OnApplyTemplate assigns them from the template.
        /// </summary>
        private RichTextBox m_RichTextBox;
        private TabControl m_TabControl;
        private ListView m_ManagedListView;
        private ListView m_AllListView;
        private TextBox m_WaterMarkTextBox;
        private Button m_DeleteButton;
        /// <summary>
        /// AddContactToInputBox sets this while it edits the document, so m_richTextBox_TextChanged
        /// returns early instead of treating its own edits as typed filter text.
        /// </summary>
        private bool ignoreTextChangedEvent = false;
        #endregion

        #region Property
        #region DependencyProperty
        /// <summary>
        /// ManagedContacts dependency property.
        /// Chat member list for Edit or New
        /// </summary>
        public static readonly DependencyProperty ManagedContactsProperty =
            DependencyProperty.Register("ManagedContacts", typeof(ObservableCollection<Contact>),
            typeof(ContactSelectControl));

        /// <summary>
        /// ExceptContacts dependency property.
        /// Donto list choose if inivited member was chatter system
        /// </summary>
        public static readonly DependencyProperty ExceptContactsProperty =
            DependencyProperty.Register("ExceptContacts", typeof(List<Profile>),
            typeof(ContactSelectControl));

        /// <summary>
        /// DialogType dependency property.
        /// Dialog to call select contact
        /// </summary>
        public static readonly DependencyProperty DialogTypeProperty =
            DependencyProperty.Register("DialogType", typeof(DialogType),
            typeof(ContactSelectControl));

        /// <summary>
        /// SelectedContact dependency property.
        /// DropDown contact selected
        /// </summary>
        public static readonly DependencyProperty SelectedContactProperty =
          DependencyProperty.Register("SelectedContact", typeof(Contact),
          typeof(ContactSelectControl));

        /// <summary>
        /// IsLoadingData dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLoadingDataProperty =
          DependencyProperty.Register("IsLoadingData", typeof(bool),
          typeof(ContactSelectControl));

        /// <summary>
        /// IsSearching dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSearchingProperty =
         DependencyProperty.Register("IsSearching", typeof(bool),
         typeof(ContactSelectControl));

        /// <summary>
        /// Filter text dependency property.
        /// </summary>
        public static readonly DependencyProperty FilterTextProperty =
         DependencyProperty.Register("FilterText", typeof(string),
         typeof(ContactSelectControl));

        /// <summary>
        /// FilterContacts dependency property.
        /// Use this to support Searching contact.
        /// </summary>
        public static readonly DependencyProperty FilterContactsProperty =
            DependencyProperty.Register("FilterContacts", typeof(ObservableCollection<Contact>),
            typeof(ContactSelectControl));

        /// <summary>
        /// SelectedContacts dependency property.
        /// Use this to support Searching contact.
        /// </summary>
        public static readonly DependencyProperty SelectedContactsProperty =
            DependencyProperty.Register("SelectedContacts", typeof(ObservableCollection<Contact>),
            typeof(ContactSelectControl));
        #endregion

        /// <summary>
        /// ManagedContacts
        /// </summary>
        public ObservableCollection<Contact> ManagedContacts
        {
            get
            {
                return (ObservableCollection<Contact>)GetValue(ManagedContactsProperty);
            }
            set
            {
                SetValue(ManagedContactsProperty, value);
            }
        }

        /// <summary>
        /// ExceptContacts
        /// </summary>
        public List<Profile> ExceptContacts
        {
            get
            {
                return (List<Profile>)GetValue(ExceptContactsProperty);
            }
            set
            {
                SetValue(ExceptContactsProperty, value);
            }
        }

        /// <summary>
        /// DialogType
        /// </summary>
        public DialogType DialogType
        {
            get
            {
                return (DialogType)GetValue(DialogTypeProperty);
            }
            set
            {
                SetValue(DialogTypeProperty, value);
            }
        }

        /// <summary>
        /// SelectedContact
        /// </summary>
        public Contact SelectedContact
        {
            get
            {
                return (Contact)GetValue(SelectedContactProperty);
            }
            set
            {
                SetValue(SelectedContactProperty, value);
            }
        }

        /// <summary>
        /// IsLoadingData
        /// </summary>
        public bool IsLoadingData
        {
            get
            {
                return (bool)GetValue(IsLoadingDataProperty);
            }
            set
            {
                SetValue(IsLoadingDataProperty, value);
            }
        }

        /// <summary>
        /// IsSearching
        /// </summary>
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

        /// <summary>
        /// Filter text
        /// </summary>
        public string FilterText
        {
            get
            {
                return (string)GetValue(FilterTextProperty);
            }
            set
            {
                SetValue(FilterTextProperty, value);
            }
        }

        /// <summary>
        /// FilterContacts
        /// </summary>
        public ObservableCollection<Contact> FilterContacts
        {
            get
            {
                return (ObservableCollection<Contact>)GetValue(FilterContactsProperty);
            }
            set
            {
                SetValue(FilterContactsProperty, value);
            }
        }
        
        /// <summary>
        /// SelectedContacts
        /// </summary>
        public ObservableCollection<Contact> SelectedContacts
        {
            get
            {
                return (ObservableCollection<Contact>)GetValue(SelectedContactsProperty);
            }
            set
            {
                SetValue(SelectedContactsProperty, value);
            }
        }

        /// <summary>
        /// True means Up, Down and Return act on the managed list, false means the all-contacts
        /// list. Text changes set it from FilterText, and each pick through DoClickOrEnter sets it
        /// back to true.
        /// </summary>
        private bool showManagedContact = true;
        /// <summary>
        /// ShowManagedContact
        /// </summary>
        public bool ShowManagedContact
        {
            get
            {
                return showManagedContact;
            }
            set
            {
                showManagedContact = value;
            }
        }

        /// <summary>
        /// Read anew on every access. When it is null, HandleResult keeps every result without
        /// checking selections, ExceptContacts or the user's own id.
        /// </summary>
        private Profile CurrentUser
        {
            get
            {
                return RenveDex.Managers.UserManager.Instance.GetUser();
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null for a missing part, so each part is null-checked
            // before use. A part of the wrong type makes its explicit cast throw
            // InvalidCastException.
            base.OnApplyTemplate();
            m_RichTextBox = (RichTextBox)GetTemplateChild(PART_InputRichtTextBox);
            m_ManagedListView = (ListView)GetTemplateChild(PART_Managed);
            m_AllListView = (ListView)GetTemplateChild(PART_All);
            m_DeleteButton = (Button)GetTemplateChild(PART_DeleteButton);
            m_TabControl = (TabControl)GetTemplateChild(PART_TabControl);
            m_WaterMarkTextBox = (TextBox)GetTemplateChild(PART_WaterMarkTextBox);

            if (m_RichTextBox != null)
            {
                m_RichTextBox.Document.PageWidth = 2048; //set width of document wider
                // Return is consumed in PreviewKeyDown as a pick. The chip handling reads only the
                // document's first block, so the content has to stay in a single paragraph.
                m_RichTextBox.AcceptsReturn = false;
                m_RichTextBox.AcceptsTab = false;
                // A preview (tunnelling) handler sees Up, Down and Return before the RichTextBox
                // moves the caret, and marking them handled keeps the caret where it is.
                m_RichTextBox.PreviewKeyDown += new KeyEventHandler(m_richTextBox_PreviewKeyDown);
                m_RichTextBox.Loaded += m_richTextBox_Loaded;
                m_RichTextBox.TextChanged += new TextChangedEventHandler(m_richTextBox_TextChanged);
            }
            
            if (m_TabControl != null)
            {
                // Tab 0 shows managed contacts; m_richTextBox_TextChanged switches to tab 1 while
                // non-blank filter text is typed.
                m_TabControl.SelectedIndex = 0;
            }

            if (m_ManagedListView != null)
            {
                m_ManagedListView.PreviewMouseDown += m_RecentListView_PreviewMouseDown;
            }

            if (m_AllListView != null)
            {
                // Bindings inside the all-contacts list then resolve against this control's
                // properties, such as FilterContacts.
                m_AllListView.DataContext = this;
                m_AllListView.PreviewMouseDown += m_AllListView_PreviewMouseDown;
            }

            if (m_WaterMarkTextBox != null)
            {
                ChangeWaterMark();
            }

            if (m_DeleteButton != null)
            {
                m_DeleteButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(m_DeleteButton_PreviewMouseLeftButtonDown);
            }

            // A collection handed in by a binding is kept, so its owner sees the picks; the
            // template is applied again whenever it changes.
            if (SelectedContacts == null)
                SelectedContacts = new ObservableCollection<Contact>();
            // Results kept from an earlier template application are dropped here.
            FilterContacts = new ObservableCollection<Contact>();

            // If managed contacts are already loaded, the first one is selected now; otherwise the
            // load event registered below does it later.
            if (ManagedContacts != null && ManagedContacts.Count > 0)
            {
                ChangeDefaultSelectedItem();
            }

            RenveDex.Managers.EventManager.Instance.Register<FinishToLoadManagedContactsEvent>(this, (arg) =>
                {
                    ChangeDefaultSelectedItem();
                });
        }

        /// <summary>
        /// Clearing all blocks removes both the chips and the typed text. The resulting text change
        /// empties SelectedContacts and, since FirstBlock is then no Paragraph, makes every managed
        /// item visible again.
        /// </summary>
        void m_DeleteButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_RichTextBox.Document.Blocks.Clear();

            ChangeWaterMark();
        }

        private void ChangeDefaultSelectedItem()
        {
            m_ManagedListView.SelectedIndex = 0;
        }

        private void ChangeWaterMark()
        {
            // Counts as content when the first paragraph holds a chip or the whole text is not
            // blank, so a lone chip with no typed text still hides the watermark.
            bool isRichTextBoxDocument = m_RichTextBox.Document.Blocks.Any() &&
                (((Paragraph)m_RichTextBox.Document.Blocks.FirstBlock).Inlines.
                Any(inline => inline is InlineUIContainer) || !string.IsNullOrWhiteSpace(GetWholeTextRange(m_RichTextBox).Text));
            
            if (m_WaterMarkTextBox == null)
                return;

            // With content, the prompt text is cleared and the delete button shown; without it,
            // the SearchAllContacts resource text is shown and the button collapsed.
            if (isRichTextBoxDocument)
            {
                m_WaterMarkTextBox.Text = string.Empty;
                m_DeleteButton.Visibility = Visibility.Visible;
            }
            else
            {
                m_WaterMarkTextBox.Text = Properties.Resources.SearchAllContacts;
                m_DeleteButton.Visibility = Visibility.Collapsed;
            }
        }

        
        /// <summary>
        /// Records the index the last Up or Down move landed on.
        /// </summary>
        private int savedIndex = -1;
        void m_richTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down move the selection in the list chosen by ShowManagedContact, skipping
            // items whose IsVisible is false. Return picks the selected item.
            switch (e.Key)
            {
                case Key.Up:
                    {
                        e.Handled = true;

                        if (ShowManagedContact)
                        {

                            int currentIndex = m_ManagedListView.SelectedIndex;

                            // No selection (-1) or index 0 leaves Up without effect. Otherwise the
                            // list is searched backwards for the nearest visible item: selected 3,
                            // item 2 hidden, item 1 visible gives 1. If none above is visible, the
                            // selection stays.
                            if (currentIndex > 0)
                            {
                                for (int i = currentIndex - 1; i >= 0; i--)
                                {
                                    if (((RenveDex.Models.Contact)m_ManagedListView.Items[i]).IsVisible)
                                    {
                                        m_ManagedListView.SelectedItem = m_ManagedListView.Items[i];
                                        m_ManagedListView.ScrollIntoView(m_ManagedListView.SelectedItem);
                                        savedIndex = i;
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            int currentIndex = m_AllListView.SelectedIndex;
                            if (currentIndex > 0)
                            {
                                for (int i = currentIndex - 1; i >= 0; i--)
                                {
                                    if (((RenveDex.Models.Contact)m_AllListView.Items[i]).IsVisible)
                                    {
                                        m_AllListView.SelectedItem = m_AllListView.Items[i];
                                        m_AllListView.ScrollIntoView(m_AllListView.SelectedItem);
                                        savedIndex = i;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case Key.Down:
                    {
                        e.Handled = true;

                        if (ShowManagedContact)
                        {
                            int currentIndex = m_ManagedListView.SelectedIndex;
                            // With no selection, Down jumps straight to index 0, even if that item
                            // is hidden.
                            if (currentIndex < 0)
                            {
                                m_ManagedListView.SelectedIndex = 0;
                            }
                            else if (currentIndex >= 0 && currentIndex < m_ManagedListView.Items.Count - 1)
                            {
                                for (int i = currentIndex + 1; i < m_ManagedListView.Items.Count; i++)
                                {
                                    if (((RenveDex.Models.Contact)m_ManagedListView.Items[i]).IsVisible)
                                    {
                                        m_ManagedListView.SelectedItem = m_ManagedListView.Items[i];
                                        m_ManagedListView.ScrollIntoView(m_ManagedListView.SelectedItem);
                                        savedIndex = i;
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            int currentIndex = m_AllListView.SelectedIndex;
                            // With no selection the index is -1, so the scan starts at 0 and the
                            // first visible item is selected.
                            if (currentIndex < m_AllListView.Items.Count - 1)
                            {
                                for (int i = currentIndex + 1; i < m_AllListView.Items.Count; i++)
                                {
                                    if (((RenveDex.Models.Contact)m_AllListView.Items[i]).IsVisible)
                                    {
                                        m_AllListView.SelectedItem = m_AllListView.Items[i];
                                        m_AllListView.ScrollIntoView(m_AllListView.SelectedItem);
                                        savedIndex = i;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case Key.Return:
                    {
                        e.Handled = true;
                        Contact selectedContact = null;
                        // Captured before DoClickOrEnter, which sets ShowManagedContact back to
                        // true whichever list the pick came from.
                        bool isManaged = false;
                        if (ShowManagedContact)
                        {
                            selectedContact = m_ManagedListView.SelectedItem as Contact;
                            isManaged = true;
                        }
                        else
                        {
                            selectedContact = m_AllListView.SelectedItem as Contact;
                        }
                        DoClickOrEnter(selectedContact);

                        // After a managed pick, the selection moves to the next visible item,
                        // wrapping to the first visible one. Picked 2 of 5 with item 3 hidden
                        // selects 4; with items 3 and 4 hidden it wraps and scans from 0.
                        if (isManaged)
                        {
                            // IndexOf gives -1 for a null or absent contact, so the forward scan
                            // then starts at item 0.
                            int currentIndex = m_ManagedListView.Items.IndexOf(selectedContact);
                            for (int i = currentIndex + 1; i < m_ManagedListView.Items.Count; i++)
                            {
                                if (((RenveDex.Models.Contact)m_ManagedListView.Items[i]).IsVisible)
                                {
                                    m_ManagedListView.SelectedItem = m_ManagedListView.Items[i];
                                    return;
                                }
                            }

                            for (int j = 0; j < m_ManagedListView.Items.Count; j++)
                            {
                                if (((RenveDex.Models.Contact)m_ManagedListView.Items[j]).IsVisible)
                                {
                                    m_ManagedListView.SelectedItem = m_ManagedListView.Items[j];
                                    return;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// ContainerFromElement climbs from the clicked element to its ListBoxItem; clicks on empty
        /// space or the scroll bar find none and are ignored. The item is marked selected before
        /// its DataContext contact is picked.
        /// </summary>
        void m_AllListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBox objListBox = sender as ListBox;
            ListBoxItem objListBoxItem = objListBox == null ? null : ItemsControl.ContainerFromElement(objListBox, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (objListBoxItem == null || objListBox == null)
            {
                return;
            }
            objListBoxItem.IsSelected = true;

            Contact selectedContact = objListBoxItem.DataContext as Contact;
            DoClickOrEnter(selectedContact);
        }

        /// <summary>
        /// Null is ignored. DialogType values other than the four listed do nothing but still
        /// return the view to the managed tab.
        /// </summary>
        private void DoClickOrEnter(Contact selectedContact)
        {
            if (selectedContact == null)
                return; // (if no selection, return...)

            switch (DialogType)
            {
                case DialogType.Call:
                case DialogType.Message:
                    SelectedContact = selectedContact;
                    RenveDex.Managers.EventManager.Instance.Send(new CloseContactViewEvent() { contact = selectedContact });
                    break;
                case DialogType.Room:
                case DialogType.InviteOthers:
                    ClickToAdd(selectedContact);
                    break;
            }

            m_TabControl.SelectedIndex = 0;
            ShowManagedContact = true;
        }

        /// <summary>
        /// Works like the all-contacts click handler, but picks inline and leaves the tab and
        /// ShowManagedContact unchanged.
        /// </summary>
        void m_RecentListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBox objListBox = sender as ListBox;
            ListBoxItem objListBoxItem = objListBox == null ? null : ItemsControl.ContainerFromElement(objListBox, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (objListBoxItem == null || objListBox == null)
            {
                return;
            }
            objListBoxItem.IsSelected = true;

            Contact selectedContact = objListBoxItem.DataContext as Contact;
            if (selectedContact == null)
                return; // (if no selection, return...)

            switch (DialogType)
            {
                case DialogType.Call:
                case DialogType.Message:
                    SelectedContact = selectedContact;
                    RenveDex.Managers.EventManager.Instance.Send(new CloseContactViewEvent() { contact = selectedContact });
                    break;
                case DialogType.Room:
                case DialogType.InviteOthers:
                    ClickToAdd(selectedContact);
                    break;
            }
        }

        private void ClickToAdd(Contact contact)
        {
            // A contact already contained in SelectedContacts is ignored, so it never gets a
            // second chip.
            if (SelectedContacts.Contains(contact))
                return;

            SelectedContacts.Add(contact);

            // Matching is by Profile.Id because search results are new Contact objects built in
            // HandleResult. Picking someone from search still hides their managed entry.
            foreach (Contact item in ManagedContacts)
            {
                if (item.Profile.Id == contact.Profile.Id)
                {
                    item.IsVisible = false;
                }
            }


            AddContactToInputBox(contact);
        }

        /// <summary>
        /// Replaces the filter text typed before the caret with a chip for the contact, then
        /// rebuilds SelectedContacts from all chips.
        /// </summary>
        private void AddContactToInputBox(Contact contact)
        {
            ignoreTextChangedEvent = true;

            try
            {
                // Any selected text is deleted before the chip is inserted.
                m_RichTextBox.Selection.Text = string.Empty;
                TextPointer caretPosition = m_RichTextBox.CaretPosition;
                bool isUIContainer;
                // Finds the end of the last chip before the caret; the typed filter text lies
                // between that point and the caret.
                TextPointer textPointerComma = SearchForComma(caretPosition, out isUIContainer);
                // With no earlier chip, everything from the document start to the caret is
                // deleted. Otherwise the text after the previous chip is replaced by a single
                // space separating the two chips.
                if (textPointerComma == null)
                {
                    m_RichTextBox.Selection.Select(m_RichTextBox.Document.ContentStart, caretPosition);
                    m_RichTextBox.Selection.Text = string.Empty;
                }
                else
                {
                    m_RichTextBox.Selection.Select(textPointerComma, caretPosition);
                    m_RichTextBox.Selection.Text = " ";
                }

                // The chip is a Border holding a TextBlock whose Tag is the contact. The rebuild
                // below and m_richTextBox_TextChanged read contacts back through exactly this
                // Border, child and Tag shape.
                Border removableItem = new Border()
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, -3),
                    Background = (SolidColorBrush)new BrushConverter().ConvertFrom(TEXT_BACKGROUND_COLOR),
                    CornerRadius = new CornerRadius(5),
                };
                
                TextBlock tbx = new TextBlock();
                tbx.Tag = contact;
                tbx.Text = contact.Profile.FullName;
                tbx.TextWrapping = TextWrapping.NoWrap;
                tbx.TextTrimming = TextTrimming.CharacterEllipsis;
                // Long names stay on one line and are cut with an ellipsis past 450 units.
                tbx.MaxWidth = 450;
                tbx.Margin = new Thickness(3, 0, 3, 0);
                
                removableItem.Child = tbx;
                
                // The chip is inserted at the end of the current selection, and a one-space Run is
                // created at the chip's ContentEnd.
                InlineUIContainer ins = new InlineUIContainer(removableItem, m_RichTextBox.Selection.End);
                Run runIns = new Run(" ", ins.ContentEnd);

                m_RichTextBox.CaretPosition = m_RichTextBox.Document.ContentEnd; //move to end
                m_RichTextBox.ScrollToEnd();
                m_RichTextBox.Focus();
            }
            finally
            {
                // Resetting in finally keeps text-change handling from staying switched off if an
                // edit throws.
                ignoreTextChangedEvent = false;
            }

            // SelectedContacts follows the chip order in the first paragraph, each contact once.
            Paragraph p = (Paragraph)m_RichTextBox.Document.Blocks.FirstBlock;
            if (p != null)
            {
                SelectedContacts.Clear();
                foreach (Inline inline in p.Inlines)
                {
                    if (inline is InlineUIContainer)
                    {
                        RenveDex.Models.Contact objContact = (((FrameworkElement)((Border)((InlineUIContainer)inline).Child).Child).Tag) as RenveDex.Models.Contact;
                        if (objContact != null)
                        {
                            if (!this.SelectedContacts.Contains(objContact))
                            {
                                SelectedContacts.Add(objContact);
                            }
                        }
                    }
                }
            }

            ChangeWaterMark();
        }
        
        void m_richTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Edits made by AddContactToInputBox are skipped here; that method rebuilds the
            // selection and watermark itself.
            if (ignoreTextChangedEvent)
                return;

            TextPointer endPosition = m_RichTextBox.CaretPosition;

            // Example: the document holds a chip for Ann, a space and "jo" with the caret after
            // "jo". The range is " jo", FilterText becomes "jo", and the search tab is shown.
            TextPointer startPosition = SearchForComma(endPosition) ?? m_RichTextBox.Document.ContentStart;
            startPosition.GetCharacterRect(LogicalDirection.Forward);

            TextRange rangeOfText1 = new TextRange(startPosition, endPosition);
            // Only leading whitespace is trimmed, so "jo " is sent as the query with its trailing
            // space.
            FilterText = rangeOfText1.Text != null ? rangeOfText1.Text.TrimStart() : null;
            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                m_TabControl.SelectedIndex = 1;
                ShowManagedContact = false;
            }
            else
            {
                m_TabControl.SelectedIndex = 0;
                ShowManagedContact = true;
            }

            // Cleared and then rebuilt from the chips still in the document, so a chip removed
            // with Backspace drops its contact.
            this.SelectedContacts.Clear();

            // When the first block is not a Paragraph (for example, the document was emptied),
            // there are no chips. Every managed item is shown, and the method returns before
            // searching and before the watermark refresh.
            if (!(m_RichTextBox.Document.Blocks.FirstBlock is Paragraph))
            {
                //If not any selected member in RichTextBox, will show whole manager member
                if (m_ManagedListView != null)
                {
                    if (m_ManagedListView.Items.Count > 0)
                    {
                        foreach (var item in m_ManagedListView.Items)
                        {
                            (item as RenveDex.Models.Contact).IsVisible = true;
                        }
                    }
                }
                
                return;
            }

            Paragraph p = (Paragraph)m_RichTextBox.Document.Blocks.FirstBlock;
            if (p != null)
            {
                foreach (Inline inline in p.Inlines)
                {
                    if (inline is InlineUIContainer)
                    {
                        // Each step uses an as-cast, so an inline container with some other
                        // content is skipped.
                        Border border = ((InlineUIContainer)inline).Child as Border;
                        FrameworkElement element = border == null ? null : border.Child as FrameworkElement;
                        RenveDex.Models.Contact objContact = element == null ? null : element.Tag as RenveDex.Models.Contact;
                        if (objContact != null)
                        {
                            if (!this.SelectedContacts.Contains(objContact))
                            {
                                this.SelectedContacts.Add(objContact);
                            }
                        }
                    }
                }
            }

            //Show again the members that are no longer selected
            foreach (Contact item in ManagedContacts)
            {
                // Contacts whose chip is gone become visible again; chipped contacts keep the
                // false value set by ClickToAdd.
                if (!SelectedContacts.Any(x => x.Profile.Id == item.Profile.Id))
                {
                    item.IsVisible = true;
                }
            }

            // Sends a request only when FilterText is not blank.
            GetSearchResult();

            // The first visible item in each list is selected so that Return picks it at once.
            if (m_ManagedListView != null)
            {
                if (m_ManagedListView.Items.Count > 0)
                {
                    foreach (var item in m_ManagedListView.Items)
                    {
                        if ((item as RenveDex.Models.Contact).IsVisible)
                        {
                            m_ManagedListView.SelectedItem = item;
                            break;
                        }
                    }
                }
            }

            if (m_AllListView != null)
            {
                if (m_AllListView.Items.Count > 0)
                {
                    foreach (var item in m_AllListView.Items)
                    {
                        if ((item as RenveDex.Models.Contact).IsVisible)
                        {
                            m_AllListView.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
            
            ChangeWaterMark();
        }

        /// <summary>
        /// Message dialogs query ContactSelectFilterResult; every other type queries
        /// ContactSelectFilterResultForRegistered. Both post FilterText as "q" and pass the query
        /// string to the callbacks so late responses can be recognised.
        /// </summary>
        private void GetSearchResult()
        {
            // FilterContacts is null until OnApplyTemplate has run, and no request is sent then.
            if (FilterContacts == null)
                return;

            if (string.IsNullOrWhiteSpace(FilterText))
            {
                return;
            }

            IsSearching = true;
            if (DialogType == DialogType.Message)
            {
                ContactSelectFilterResult contactSelectFilterResult = new ContactSelectFilterResult()
                {
                    QueryString = FilterText
                };

                RenveDex.Models.Repositories.EvmevoRepository<ContactSelectFilterResult>.Instance.LoadByPost(contactSelectFilterResult, new Dictionary<string, object> { { "q", FilterText } },
                    (result) =>
                    {
                        this.HandleResult(result, contactSelectFilterResult.QueryString);
                    },
                    err =>
                    {
                        this.HandleSearchError(contactSelectFilterResult.QueryString, err.Message);
                    }, true);
            }
            else
            {
                ContactSelectFilterResultForRegistered contactSelectFilterResult = new ContactSelectFilterResultForRegistered()
                {
                    QueryString = FilterText
                };

                RenveDex.Models.Repositories.EvmevoRepository<ContactSelectFilterResultForRegistered>.Instance.LoadByPost(contactSelectFilterResult, new Dictionary<string, object> { { "q", FilterText } },
                    (result) =>
                    {
                        this.HandleResult(result, contactSelectFilterResult.QueryString);
                    },
                     err =>
                     {
                         this.HandleSearchError(contactSelectFilterResult.QueryString, err.Message);
                     }, true);
            }
        }

        /// <summary>
        /// Logs the query's length and the error message, not the query text.
        /// </summary>
        private void HandleSearchError(String queryString, String errMessage)
        {
            RenveDex.Managers.LogManager.Instance.LogError(
                String.Format("Failed to search key word with length: {0}, error: {1}",
                queryString.Length, errMessage));
            UIRunner.Instance.Invoke(() =>
            {
                // Only the current query may clear IsSearching; an error for an older query leaves
                // a newer search's flag alone.
                if (queryString.Equals(this.FilterText))
                {
                    IsSearching = false;
                }
            });
        }

        private void HandleResult<T>(IList<T> results, string QueryString)
        {

            // Results for a query other than the current FilterText are discarded. Otherwise
            // FilterContacts is replaced with results that are not already selected (by
            // Profile.Id), not the current user and not in ExceptContacts. Example: results A, B
            // (self) and C (selected) leave only A.
            UIRunner.Instance.BeginInvoke(() =>
            {
                if (QueryString.Equals(this.FilterText))
                {
                    FilterContacts.Clear();
                    foreach (T item in results)
                    {
                        ContactSelectFilterResult contact = item as ContactSelectFilterResult;
                        if (CurrentUser == null
                            || ((this.SelectedContacts == null || (this.SelectedContacts != null
                                    && !this.SelectedContacts.Any(x => x.Profile.Id == contact.ProfileId)))
                                && CurrentUser.Id != contact.ProfileId
                                && (ExceptContacts == null || (this.ExceptContacts != null
                                    && !this.ExceptContacts.Any(p => p.Id == contact.ProfileId)))))
                        {
                            // Each kept result becomes a new Contact with presence hidden and a
                            // Profile built from ProfileId, Email and FullName.
                            this.FilterContacts.Add(new Contact()
                            {
                                ShouldShowPresence = false,
                                Profile = new Profile()
                                {
                                    Id = contact.ProfileId,
                                    Email = contact.Email,
                                    FullName = contact.FullName
                                }
                            });
                        }
                    }

                    IsSearching = false;
                }
            });
        }

        /// <summary>
        /// Spans the whole document; ChangeWaterMark tests its text for non-whitespace content.
        /// </summary>
        public TextRange GetWholeTextRange(RichTextBox m_richTextBox)
        {
            return new TextRange(m_richTextBox.Document.ContentStart, m_richTextBox.Document.ContentEnd);
        }

        /// <summary>
        /// Calls the two-argument overload and discards its out flag.
        /// </summary>
        private static TextPointer SearchForComma(TextPointer startPos)
        {
            bool unused;
            return SearchForComma(startPos, out unused);
        }

        /// <summary>
        /// Walks backwards through the inlines from the position. A Run with a predecessor sends
        /// the walk to the predecessor's ContentEnd, and the first InlineUIContainer reached
        /// returns its ContentEnd with the flag true. A Run with no predecessor, or any other
        /// inline, gives null and false.
        /// </summary>
        private static TextPointer SearchForComma(TextPointer startPos, out bool isUIContainer)
        {
            startPos.GetTextInRun(LogicalDirection.Backward);
            Inline inline = startPos.Parent as Inline;
            // A position whose parent is not an inline, such as paragraph level, starts from the
            // paragraph's last inline.
            if (inline == null && startPos.Paragraph != null)
            {
                inline = startPos.Paragraph.Inlines.LastInline;
            }
            if (inline is Run && inline.PreviousInline != null)
            {
                return SearchForComma(inline.PreviousInline.ContentEnd, out isUIContainer);
            }
            else if (inline is InlineUIContainer)
            {
                isUIContainer = true;
                return inline.ContentEnd;
            }
            else
            {
                isUIContainer = false;
                return null;
            }
        }

        /// <summary>
        /// Focus goes to the input once it loads, so typing can start without a click.
        /// </summary>
        void m_richTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            m_RichTextBox.Focus();
        }
        #endregion
    }
}
