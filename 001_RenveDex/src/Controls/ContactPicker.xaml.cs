/*
 * Presents a list of contacts in a popup from the control template and lets the user pick one by
 * mouse or keyboard. A pick is reported through the ContactSelected event and, when the value
 * changes, a bubbling SelectedContactChanged routed event. OnApplyTemplate must run before the
 * list and popup members are used, because it fetches both template parts and attaches a mouse
 * handler to every list item through a generated item style. Selection, navigation and ItemsCount
 * pass over contacts whose IsVisible is false rather than expecting them removed. Opening the
 * popup, or a finished filter over the same Contacts collection, scrolls the list to its top and
 * selects the first visible contact.
 */
using RenveDex.Helpers;
using RenveDex.Models;
using MahApps.Metro;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RenveDex.Controls
{
    [TemplatePart(Name = PART_ContactListView,  Type = typeof(ListView))]
    [TemplatePart(Name = PART_ContactPickerPopup, Type = typeof(Popup))]
    public class ContactPicker : Control
    {
        /// <summary>
        /// Carries the picked contact to ContactSelected handlers; the contact is fixed at
        /// construction.
        /// </summary>
        public class ContactSelectedEventArgs : EventArgs
        {
            public ContactSelectedEventArgs(Contact contact)
            {
                Contact = contact;
            }
            public Contact Contact { get; private set; }
        }
        private const string PART_ContactPickerPopup = "PART_ContactPickerPopup";
        private const string PART_ContactListView = "PART_ContactListView";

        /// <summary>
        /// Template parts stay null until OnApplyTemplate runs, and members that use them without a
        /// check need the template applied first.
        /// </summary>
        private ListView m_ContactListView;
        private Popup m_Popup;
        public delegate void ContactSelectedEventHandler(object sender, ContactSelectedEventArgs e);
        /// <summary>
        /// Raised on a mouse pick or on Return with a registered contact; a mouse pick is ignored
        /// entirely when nothing subscribes, see Contact_PreviewMouseDown.
        /// </summary>
        public event ContactSelectedEventHandler ContactSelected;

        public static readonly DependencyProperty ContactsProperty = DependencyProperty.Register(nameof(Contacts), typeof(ObservableCollection<Contact>), typeof(ContactPicker));
        public ObservableCollection<Contact> Contacts
        {
            get { return (ObservableCollection<Contact>)GetValue(ContactsProperty); }
            set { SetValue(ContactsProperty, value); }
        }
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContactPicker));
        /// <summary>
        /// WPF bindings, styles and triggers write IsOpenProperty through SetValue directly, so the
        /// scroll reset and mouse capture release below run only when code assigns this CLR
        /// property. The default is false because no metadata is given.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set
            {
                if (value)
                {
                    // Opening resets the list so each open starts from the first visible contact;
                    // this needs m_ContactListView from the template.
                    SetListViewScrollToHome();
                }
                else
                {
                    ReleaseMouseCapture();
                }
                SetValue(IsOpenProperty, value);
            }
        }
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(ContactPicker));
        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }
        /// <summary>
        /// Binds two-way by default so a binding on SelectedContact receives picks made here. The
        /// default is one Contact created at registration and shared by every picker without its
        /// own value; the callback fires only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SelectedContactProperty = DependencyProperty.Register(nameof(SelectedContact), typeof(Contact), typeof(ContactPicker), new FrameworkPropertyMetadata(new Contact(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedContactPropertyChanged));
        public Contact SelectedContact
        {
            get { return (Contact)GetValue(SelectedContactProperty); }
            set
            {
                SetValue(SelectedContactProperty, value);
            }
        }

        private static void OnSelectedContactPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ContactPicker;
            control?.OnSelectedContactChanged((Contact)e.OldValue, (Contact)e.NewValue);
        }

        public static readonly DependencyProperty SelectedContactsProperty = DependencyProperty.Register(nameof(SelectedContacts), typeof(ObservableCollection<Contact>), typeof(ContactPicker));
        public ObservableCollection<Contact> SelectedContacts
        {
            get { return (ObservableCollection<Contact>)GetValue(SelectedContactsProperty); }
            set { SetValue(SelectedContactsProperty, value); }
        }

        public static readonly RoutedEvent SelectedContactChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectedContactChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Contact>), typeof(ContactPicker));
        public event RoutedPropertyChangedEventHandler<Contact> SelectedContactChanged
        {
            add { AddHandler(SelectedContactChangedEvent, value); }
            remove { RemoveHandler(SelectedContactChangedEvent, value); }
        }

        /// <summary>
        /// Wraps the old and new values in a routed event that bubbles up from this control, so
        /// ancestors can handle it without subscribing to the picker directly.
        /// </summary>
        private void OnSelectedContactChanged(Contact oldValue, Contact newValue)
        {
            RoutedPropertyChangedEventArgs<Contact> evnt = new RoutedPropertyChangedEventArgs<Contact>(oldValue, newValue);
            evnt.RoutedEvent = SelectedContactChangedEvent;
            RaiseEvent(evnt);
        }

        public int ItemsCount
        {
            get
            {
                // Counts only visible contacts among the list view's items: 10 items with 3 hidden
                // gives 7. It throws if read before the template is applied.
                return m_ContactListView.Items.Cast<Contact>().Count(x => x.IsVisible);
            }
        }

        public ContactPicker()
        {
            // Any key
            Keyboard.AddKeyDownHandler(this, OnKeyDown);
            // A delayed filter over these contacts changed which of them are visible.
            RenveDex.Managers.EventManager.Instance.Register<Events.FilterCompletedEvent>(this, arg =>
            {
                // Only filters whose source wraps this very Contacts instance, compared by
                // reference and not by content, reset the list. The null check skips events that
                // arrive before the template exists.
                if (m_ContactListView != null && arg.Source != null && ReferenceEquals(arg.Source.Source, Contacts))
                {
                    SetListViewScrollToHome();
                }
            });
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Both parts are cast directly, so the template must supply a Popup and a ListView
            // under these names.
            m_Popup = (Popup)GetTemplateChild(PART_ContactPickerPopup);

            m_ContactListView = (ListView)GetTemplateChild(PART_ContactListView);

            // overide list view options.
            Style itemContainerStyle = new Style(typeof(ListBoxItem), (Style)FindResource("ContactListItem"));
            // The new style builds on the ContactListItem resource, which FindResource requires to
            // exist, and adds a PreviewMouseDown setter to every generated item. The tunneling
            // preview event lets the pick happen before the item's own mouse handling.
            itemContainerStyle.Setters.Add(new EventSetter(PreviewMouseDownEvent, new MouseButtonEventHandler(Contact_PreviewMouseDown)));
            m_ContactListView.ItemContainerStyle = itemContainerStyle;
        }

        private void Contact_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Contact selectedContact = ((ListBoxItem)sender).Content as Contact;
            // A pick counts only when the item holds a Contact and something listens to
            // ContactSelected; otherwise SelectedContact is unchanged, the popup stays open and
            // the click proceeds as usual.
            if (selectedContact != null && ContactSelected != null)
            {
                // SelectedContact is assigned before the event is raised so handlers reading it
                // see the new pick; closing afterwards also releases mouse capture.
                SelectedContact = selectedContact;
                ContactSelected(sender, new ContactSelectedEventArgs(selectedContact));
                IsOpen = false;
                e.Handled = true;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While closed, any key opens the popup and is marked handled, so that first key press
            // does nothing else here.
            if (!IsOpen)
            {
                IsOpen = true;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                IsOpen = false;
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Return)
            {
                // Return picks the current SelectedContact only if its profile is registered;
                // otherwise the key stays unhandled and the popup stays open. Unlike a mouse pick,
                // it closes even when nobody subscribes to ContactSelected.
                if (SelectedContact != null && SelectedContact.Profile.IsRegistered)
                {
                    IsOpen = false;
                    e.Handled = true;
                    if (ContactSelected != null)
                    {
                        ContactSelected(sender, new ContactSelectedEventArgs(SelectedContact));
                    }
                }
            }
        }

        private void OnMouseDownOutsideCapturedElement(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
        }

        private void FocusOnListViewItem(ListView listView)
        {
            // ContainerFromItem returns null for an item with no generated container, so this
            // falls back to the first item's container, and if that is missing too nothing gets
            // focus.
            ListViewItem item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromItem(listView.SelectedItem);
            if (item == null && listView.Items.Count > 0)
            {
                item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromItem(listView.Items[0]);
            }
            if (item != null)
            {
                item.Focus();
            }
        }

        private void SetListViewScrollToHome()
        {
            // The ScrollViewer sits inside the ListView's template, so it is found by walking the
            // visual tree; if none is found the scroll is skipped.
            ScrollViewer scrollViewer = VisualHelper.FindChildOfType<ScrollViewer>(m_ContactListView);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHome();
            }
            // FirstOrDefault yields null when no contact is visible, which clears the selection.
            m_ContactListView.SelectedItem = m_ContactListView.Items.Cast<Contact>().FirstOrDefault(x => x.IsVisible);
        }

        public void MoveToPreviousSelectedItem()
        {
            int currentIndex = m_ContactListView.SelectedIndex;
            // Searches backwards from just before the selection: with SelectedIndex 3 and item 2
            // hidden, Take(3).Reverse() yields 2, 1, 0 and item 1 is chosen. With no selection the
            // index is -1, Take yields nothing and the selection does not move.
            Contact item = m_ContactListView.Items.Cast<Contact>().Take(currentIndex).Reverse().FirstOrDefault(x => x.IsVisible);
            if (item != null)
            {
                m_ContactListView.SelectedItem = item;
                m_ContactListView.ScrollIntoView(item);
            }
        }

        public void MoveToNextSelectedItem()
        {
            int currentIdex = m_ContactListView.SelectedIndex;
            // Searches forward from the item after the selection: with SelectedIndex 1 and item 2
            // hidden, item 3 is chosen. With no selection, Skip(0) starts at the top, so the first
            // visible contact is selected.
            Contact item = m_ContactListView.Items.Cast<Contact>().Skip(currentIdex + 1).FirstOrDefault(x => x.IsVisible);
            if (item != null)
            {
                m_ContactListView.SelectedItem = item;
                m_ContactListView.ScrollIntoView(item);
            }
        }

        public void SetPopupPosition(double horizontalOffset)
        {
            // Shifts the popup sideways from its placement; needs the template applied.
            m_Popup.HorizontalOffset = horizontalOffset;
        }
    }
}
