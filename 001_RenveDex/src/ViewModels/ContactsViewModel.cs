/*
 * Shows the user's contacts in a window and filters them by the typed text. The constructor starts
 * an asynchronous load into a full list, and ApplyFilter copies the matching contacts into the
 * bound Contacts collection. Every change of FilterText rebuilds that collection from the full
 * list. Message and call close the window before acting on the contact's profile. Delete changes
 * the lists only after the delete reports success.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Native contacts window: the user's contacts, filtered by the typed text, with message, call
    /// and delete actions for one contact.
    /// </summary>
    public class ContactsViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the full unfiltered list; Contacts is only a filtered copy of it, so a deletion
        /// must update both.
        /// </summary>
        private IList<Contact> _allContacts = new List<Contact>();
        private string _filterText;
        private bool _isLoadingData;

        public ContactsViewModel()
        {
            Contacts = new ObservableCollection<Contact>();
            // Stays true until the load callback runs; the error argument is never checked, and a
            // null list becomes an empty one.
            IsLoadingData = true;
            UserManager.Instance.LoadUserContacts((contacts, error) =>
            {
                // The load callback may arrive on another thread; the collections are bound to the
                // view, so they are changed through BeginInvoke.
                UIRunner.Instance.BeginInvoke(() =>
                {
                    IsLoadingData = false;
                    _allContacts = contacts ?? new List<Contact>();
                    ApplyFilter();
                });
            });
        }

        public ObservableCollection<Contact> Contacts { get; private set; }

        public bool IsLoadingData
        {
            get { return _isLoadingData; }
            set { SetValueAndRaiseEvent(ref _isLoadingData, value, () => IsLoadingData); }
        }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                SetValueAndRaiseEvent(ref _filterText, value, () => FilterText);
                // ApplyFilter runs on every set, so the shown list is rebuilt even if the text is
                // unchanged.
                ApplyFilter();
            }
        }

        public ICommand MessageCommand
        {
            get
            {
                return new DelegateCommandWithParam<Contact>(contact =>
                {
                    // A contact without a profile has no id to send, so the command does nothing.
                    if (contact == null || contact.Profile == null) return;
                    CloseWindow();
                    EventManager.Instance.Send(new ConversationRequestedEvent(new[] { contact.Profile.Id }));
                });
            }
        }

        public ICommand CallCommand
        {
            get
            {
                return new DelegateCommandWithParam<Contact>(contact =>
                {
                    if (contact == null || contact.Profile == null) return;
                    CloseWindow();
                    AdHocMeeting.StartAdHocMeeting(new List<Profile> { contact.Profile }, true);
                });
            }
        }

        public ICommand DeleteContactCommand
        {
            get
            {
                return new DelegateCommandWithParam<Contact>(contact =>
                {
                    if (contact == null) return;
                    // If the delete fails, both lists stay as they are and nothing is shown to the
                    // user.
                    UserManager.Instance.DeleteContact(contact, succeeded =>
                    {
                        if (succeeded)
                        {
                            UIRunner.Instance.BeginInvoke(() =>
                            {
                                // Removing the contact from the full list too keeps a later filter
                                // from showing it again.
                                _allContacts.Remove(contact);
                                Contacts.Remove(contact);
                            });
                        }
                    });
                });
            }
        }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        /// <summary>
        /// A blank filter shows every contact.
        /// </summary>
        private void ApplyFilter()
        {
            Contacts.Clear();
            // A filter such as "  " counts as blank and shows every contact; otherwise UserManager
            // decides whether a contact matches.
            foreach (var contact in _allContacts.Where(c => string.IsNullOrWhiteSpace(_filterText) || UserManager.Instance.DoesContactPassFilter(c, _filterText)))
            {
                Contacts.Add(contact);
            }
        }

        private void CloseWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(ContactsViewModel));
        }
    }
}
