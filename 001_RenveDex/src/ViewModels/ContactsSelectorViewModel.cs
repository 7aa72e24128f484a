/*
 * Lets the user pick profiles, either from contacts loaded by the view model or from profiles
 * passed in directly. The first constructor shows the contacts UserManager already holds, then
 * replaces them with the result of the repository load, applying the registered-only and exclusion
 * filters both times. The second constructor wraps the given profiles as unselected contacts. Each
 * Contact's Flag holds its selection state: Confirm collects the flagged profiles into
 * SelectedProfiles, and Cancel sets SelectedProfiles to null. When Title equals the group-call
 * resource string, unregistered contacts cannot be flagged.
 */
namespace RenveDex.ViewModels
{
    using Controls;
    using Helpers;
    using Managers;
    using Models;
    using Models.Repositories;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// User control for selecting members from a contacts list.
    /// </summary>
    public class ContactsSelectorViewModel : BaseViewModel
    {
        private bool _isForAddPresenters;

        private ObservableCollection<Contact> _contacts = new ObservableCollection<Contact>();

        private string _title = "";

        private bool _isNotBusy = true;

        private string _confirmButtonContent = "";
        
        internal ContactsSelectorViewModel(
            string title, 
            string confirmButtonContent,
            List<Profile> excepts = null, 
            bool onlyRegisteredContacts = false,
            string prompt = null)
        {
            Title = title;
            ConfirmButtonContent = confirmButtonContent;
            // Starts busy. Only LoadContacts sets IsNotBusy back to true: when held contacts
            // exist, when the repository load finishes, or when it fails.
            IsNotBusy = false;
            PromptText = prompt;
            LoadContacts(excepts, onlyRegisteredContacts);
        }

        internal ContactsSelectorViewModel(
            string title, 
            List<Profile> profiles, 
            string confirmButtonContent, 
            string prompt = null, 
            bool isForAddPresenters = false)
        {
            Title = title;
            ConfirmButtonContent = confirmButtonContent;
            // The profiles are already supplied, so nothing is loaded and the view starts not
            // busy.
            IsNotBusy = true;
            IsForAddPresenters = isForAddPresenters;
            PromptText = prompt;

            foreach(Profile profile in profiles)
            {
                // Every wrapped profile starts unselected, because Flag is what ConfirmCommand and
                // OnConfirm read.
                Contact contact = new Contact()
                {
                    Profile = profile,
                    Flag = false
                };

                Contacts.Add(contact);
            }
        }
        
        /// <summary>
        /// Stays null until a command runs. OnConfirm fills it with the flagged profiles, and
        /// CloseContactsSelectorWindow sets it to null.
        /// </summary>
        public List<Profile> SelectedProfiles { get; private set; }
        
        public ObservableCollection<Contact> Contacts
        {
            get
            {
                return _contacts;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            private set
            {
                SetValueAndRaiseEvent(ref _title, value, () => Title);
            }
        }

        public string PromptText { get; set; }

        public bool IsNotBusy
        {
            get
            {
                return _isNotBusy;
            }

            set
            {
                SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy);
            }
        }

        public bool IsForAddPresenters 
        { 
            get
            {
                return _isForAddPresenters;
            }

            set
            {
                SetValueAndRaiseEvent(ref _isForAddPresenters, value, () => IsForAddPresenters);
            }
        }
        
        public string ConfirmButtonContent
        {
            get
            {
                return _confirmButtonContent;
            }

            private set
            {
                SetValueAndRaiseEvent(ref _confirmButtonContent, value, () => ConfirmButtonContent);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(CloseContactsSelectorWindow);
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                // The can-execute check rescans Contacts, so Confirm is enabled only while at
                // least one contact is flagged.
                return new DelegateCommand(OnConfirm, () => Contacts.Any(x => x.Flag));
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return new DelegateCommand(OnSelectAll);
            }
        }

        public ICommand UnselectAllCommand
        {
            get
            {
                return new DelegateCommand(OnUnselectAll);
            }
        }

        public ICommand SelectContactCommand
        {
            get
            {
                return new DelegateCommandWithParam<Contact>(OnSelectContact);
            }
        }

        private void LoadContacts(List<Profile> excepts, bool onlyRegisteredContacts)
        {
            Contacts.Clear();
            
            IEnumerable<Contact> localContacts = UserManager.Instance.GetUserContacts();
            // Held contacts are shown at once, before the repository call. If GetUserContacts
            // returns null or nothing, nothing is added here and the view stays busy until a
            // repository callback runs.
            if (localContacts != null && localContacts.Count() > 0)
            {
                if (onlyRegisteredContacts)
                {
                    localContacts = localContacts.Where(x => x.Profile.IsRegistered);
                }

                if (excepts != null)
                {
                    // List.Contains uses Profile's Equals, so which contacts are excluded depends
                    // on how Profile defines equality.
                    localContacts = localContacts.Where(x => !excepts.Contains(x.Profile));
                }

                // Where is lazy, so the filters actually run inside this UI-thread call, where the
                // bound ObservableCollection is changed.
                UIRunner.Instance.Invoke(() =>
                {
                    foreach (Contact contact in localContacts)
                    {
                        Contacts.Add(contact);
                    }

                    IsNotBusy = true;
                });
            }

            EvmevoRepository<Contact>.Instance.Load(
                null,
                null,
               (IList<Contact> contacts) =>
               {
                   LogManager.Instance.LogInfo("ContactsSelectorViewModel: Loaded ", contacts.Count, " contacts successfully");

                   // The whole unfiltered list is saved. Dropping the current user, which the
                   // held-contacts path above does not do, and the other two filters apply only to
                   // what is displayed.
                   UserManager.Instance.SaveUserContacts(contacts.Copy());
                   IEnumerable<Contact> tempContacts = contacts.Where(x => !x.Profile.IsCurrentUser);
                   if (onlyRegisteredContacts)
                   {
                       tempContacts = tempContacts.Where(x => x.Profile.IsRegistered);
                   }

                   if (excepts != null)
                   {
                       tempContacts = tempContacts.Where(x => !excepts.Contains(x.Profile));
                   }

                   // BeginInvoke queues the rebuild on the UI thread without waiting. IsNotBusy is
                   // false while the list is cleared and refilled, and presence display is turned
                   // off for each shown contact.
                   UIRunner.Instance.BeginInvoke(() =>
                   {
                       IsNotBusy = false;
                       Contacts.Clear();

                       foreach (Contact contact in tempContacts)
                       {
                           contact.ShouldShowPresence = false;
                           Contacts.Add(contact);
                       }

                       IsNotBusy = true;
                   });

               },
               (IEvmevoRepositoryError err) =>
               {
                   // On failure, any held contacts already shown stay in the list, and the view is
                   // marked not busy before the error dialog appears.
                   LogManager.Instance.LogError("Error loading contacts...." + err.Message);
                   IsNotBusy = true;
                   err.ShowGeneralError();
               }, true);
        }

        private void CloseContactsSelectorWindow()
        {
            SelectedProfiles = null;
            WindowManager.Instance.CloseWindow(typeof(ContactsSelectorViewModel), false);
        }

        private void OnConfirm()
        {
            WindowManager.Instance.CloseWindow(typeof(ContactsSelectorViewModel), false);
            // Flagged profiles keep list order. For example, if the first and third of three
            // contacts are flagged, the result is a two-item list in that order.
            SelectedProfiles = Contacts.Where(x => x.Flag).Select(x => x.Profile).ToList();
        }

        private void OnSelectAll()
        {
            // Only contacts with IsVisible true are changed; hidden ones keep their flags.
            IEnumerable<Contact> selectedContacts = Contacts.Where(x => x.IsVisible);
            foreach (Contact contact in selectedContacts)
            {
                // In the group-call dialog, detected by comparing Title with that resource string,
                // unregistered contacts are skipped. In any other dialog, every visible contact is
                // flagged.
                if(contact.Profile.IsRegistered || !Title.Equals(Properties.Resources.ContactsSelectorViewModel_OnSelectAll_Group_Call))
                {
                    contact.Flag = true;
                }
            }           
        }

        private void OnUnselectAll()
        {
            // Clears the flags of visible contacts only, like OnSelectAll but without the
            // registration rule.
            IEnumerable<Contact> unselectedContacts = Contacts.Where(x => x.IsVisible);
            foreach (Contact contact in unselectedContacts)
            {
                contact.Flag = false;
            }
        }

        private void OnSelectContact(Contact contact)
        {
            // A null parameter is ignored. Toggling follows the same rule as OnSelectAll, so in
            // the group-call dialog, clicking an unregistered contact does nothing.
            if (contact != null) 
            {
                if (contact.Profile.IsRegistered || !Title.Equals(Properties.Resources.ContactsSelectorViewModel_OnSelectAll_Group_Call))
                {
                    contact.Flag = !contact.Flag; 
                }
            }
        }
    }
}
