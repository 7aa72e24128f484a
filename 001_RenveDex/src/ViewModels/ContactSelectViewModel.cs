/*
 * Drives a contact-picker dialog whose title, button text and button visibility depend on the
 * DialogType given to the constructor. Construction starts an asynchronous contact load through
 * the repository; HandelResult filters the results, fills AllContacts on the UI thread, then asks
 * PresenceManager to refresh presence for the shown profiles. The dialog ends in one of three
 * ways: submit copies SelectedContacts into SelectedProfiles, a CloseContactViewEvent sets
 * SelectedProfile, or CreateMessage closes the window and sends a CreateGroupMessageEvent.
 * SelectedProfiles and SelectedProfile have private setters and carry the dialog's outcome.
 */
using System.Collections.Generic;
using System.Linq;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using System.Windows.Input;
using RenveDex.Models.Repositories;
using RenveDex.Models;
using System.Collections.ObjectModel;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class ContactSelectViewModel : BaseViewModel
    {
        /// <summary>
        /// Localized strings read from Resources when each instance is created; TITLE_ROOM is used
        /// as a prefix that the constructor joins to the room name.
        /// </summary>
        string TITLE_ROOM = Resources.ContactSelectViewModel_TITLE_ROOM;
        string TITLE_CALL = Resources.ContactSelectViewModel_TITLE_CALL;
        string TITLE_INVITE_OTHERS = Resources.ContactSelectViewModel__TITLE_INVITE_OTHERS;
        string TITLE_MESSAGE = Resources.ContactSelectViewModel_TITLE_MESSAGE;

        string BUTTON_CONTENT_ADD = Resources.ContactSelectViewModel_BUTTON_CONTENT_ADD;
        string BUTTON_CONTENT_INVITE = Resources.ContactSelectViewMdoel_BUTTON_CONTENT_INVITE;

        /// <summary>
        /// True from the start of LoadContacts until either the UI-thread callback has filled
        /// AllContacts or the load error handler runs.
        /// </summary>
        private bool isLoadingData;
        private ObservableCollection<Contact> selectedContacts = new ObservableCollection<Contact>();
        private ObservableCollection<Contact> _allContacts = new ObservableCollection<Contact>();
        /// <summary>
        /// Holds the excepts list exactly as given, so it is null when the constructor received no
        /// list.
        /// </summary>
        private List<Profile> _hideContacts = new List<Profile>();
        private bool buttonVisibile;
        private bool needShowGroupMessage;
        private DialogType dialogType;
        private bool buttonEnabled;
        private string buttonContent = string.Empty;

        private string title = string.Empty;

        #region " Constructor "

        public ContactSelectViewModel(DialogType type, string roomName = "", List<Profile> excepts = null)
        {
            // Only Room and InviteOthers set button text and make the button visible; Call and
            // Message leave ButtonContent empty and ButtonVisibile at its default false, and only
            // Message turns on the group-message option.
            switch(type)
            {
                case DialogType.Room:
                    // roomName defaults to an empty string, so with no name the title is just the
                    // TITLE_ROOM text.
                    this.Title = TITLE_ROOM + roomName;
                    this.ButtonContent = BUTTON_CONTENT_ADD;
                    this.ButtonVisibile = true;
                    this.NeedShowGroupMessage = false;
                    break;
                case DialogType.Call:
                    this.Title = TITLE_CALL;
                    this.NeedShowGroupMessage = false;
                    break;
                case DialogType.InviteOthers:
                    this.Title = TITLE_INVITE_OTHERS;
                    this.ButtonContent = BUTTON_CONTENT_INVITE;
                    this.ButtonVisibile = true;
                    this.NeedShowGroupMessage = false;
                    break;
                case DialogType.Message:
                    this.Title = TITLE_MESSAGE;
                    this.NeedShowGroupMessage = true;
                    break;
            }
            this.DialogType = type;
            this._hideContacts = excepts;
            // LoadContacts returns before any contacts arrive; AllContacts is filled later by
            // HandelResult.
            this.LoadContacts(excepts);
            // SelectedProfiles is assigned only here and is afterwards only cleared and refilled
            // by OnSubmit, so it stays the same list instance for the dialog's lifetime.
            this.SelectedProfiles = new List<Profile>();

            // Picks a single contact as the result: the handler stores that contact's Profile in
            // SelectedProfile and closes the dialog, leaving SelectedProfiles empty unless a
            // submit already filled it.
            EventManager.Instance.Register<CloseContactViewEvent>(this, (arg) =>
            {
                this.SelectedProfile = arg.contact.Profile;
                this.CloseWindow();
            });
        }

        #endregion

        /// <summary>
        /// The setter replaces the collection without raising a change notification; CanExecute
        /// reads its Count each time it is evaluated.
        /// </summary>
        public ObservableCollection<Contact> SelectedContacts
        {
            get { return this.selectedContacts; }
            set { this.selectedContacts = value; }
        }
        
        public List<Profile> SelectedProfiles { get; private set; }

        public Profile SelectedProfile { get; private set; }

        public ICommand CleanupWindowCommand
        {
            get
            {
                // Each read of this property builds a new DelegateCommand.
                return new DelegateCommand(() => { this.CleanupWindow(); });
            }
        }

        public ICommand CreateMessageCommand
        {
            get
            {
                return new DelegateCommand(this.CreateMessage);
            }
        }

        /// <summary>
        /// Closes the picker before broadcasting CreateGroupMessageEvent; nothing is copied into
        /// SelectedProfiles on this path.
        /// </summary>
        private void CreateMessage()
        {
            this.CloseWindow();
            EventManager.Instance.Send(new CreateGroupMessageEvent());
        }

        #region " Loading Data "

        public bool IsLoadingData
        {
            get { return this.isLoadingData; }
            set { SetValueAndRaiseEvent(ref this.isLoadingData, value, () => this.IsLoadingData, this.isLoadingData); }
        }
        
        private void LoadContacts(List<Profile> excepts)
        {
            // AllContacts is emptied while the request is pending; on failure it stays empty and
            // only IsLoadingData is reset before the general error is shown.
            this.IsLoadingData = true;
            this.AllContacts.Clear();
            // The first two arguments are passed as null; results go to HandelResult with the same
            // excepts list, and errors are logged, end the loading state and call
            // ShowGeneralError.
            EvmevoRepository<Contact>.Instance.Load(null,
                                                  null,
                                                  contacts => this.HandelResult(contacts, excepts),
                                                  err => 
                                                  {
                                                        LogManager.Instance.LogError(string.Format("Error loading contacts.... {0}", err.Message));
                                                        this.IsLoadingData = false; err.ShowGeneralError(); 
                                                  });
        }

        /// <summary>
        /// Items that are not a Contact are dropped by the as-cast; every kept contact gets
        /// ShouldShowPresence set before any filtering, and all changes to bound state are posted
        /// through UIRunner.BeginInvoke.
        /// </summary>
        private void HandelResult<T>(IList<T> results, List<Profile> excepts)
        {
            var list = new List<Contact>();
            foreach (var c in results)
            {
                var contact = c as Contact;
                if (contact != null)
                {
                    contact.ShouldShowPresence = true;
                    list.Add(contact);
                }
            }
            LogManager.Instance.LogInfo("ContactSelectViewModel: Loaded ", list.Count,
                                           " contacts successfully");

            // Example: 5 loaded contacts, one of them the current user and one whose Profile is in
            // excepts, leave 3 to show; matching uses List.Contains, so it relies on Equals for
            // Profile.
            var tempContacts = list.Where(x => x.Profile.IsCurrentUser == false);
            if (excepts != null)
                tempContacts = tempContacts.Where(x => excepts.Contains(x.Profile) == false);

            // tempContacts is a deferred LINQ query, so its filters run inside this callback, once
            // for AllContacts and again for the presence list below.
            UIRunner.Instance.BeginInvoke(() =>
            {
                // Cleared again on the UI thread so the collection holds only this result.
                this.AllContacts.Clear();
                foreach (Contact contact in tempContacts)
                    this.AllContacts.Add(contact);
                // Sent after AllContacts holds the filtered contacts and before IsLoadingData
                // drops to false.
                EventManager.Instance.Send(new FinishToLoadManagedContactsEvent());
                this.IsLoadingData = false;

                // Contacts with a null Profile are skipped; the presence request takes the ids of
                // the shown profiles as a materialized list.
                PresenceManager.Instance.UpdatePresences(tempContacts.Where(c => c.Profile != null).Select(c => c.Profile.Id).ToList());
            });
        }

        #endregion

        #region " Handle Submit "

        public ICommand SubmitButtonCommand
        {
            get
            {
                // The submit command is enabled through CanExecute, which needs at least one
                // selected contact.
                return new DelegateCommand(this.OnSubmit, this.CanExecute);
            }
        }
        
        private bool CanExecute()
        {
            return this.SelectedContacts.Count > 0;
        }

        private void OnSubmit()
        {
            // Cleared first so a repeated submit does not duplicate profiles; the resulting order
            // follows SelectedContacts.
            this.SelectedProfiles.Clear();
            foreach (Contact contact in this.SelectedContacts)
            {
                this.SelectedProfiles.Add(contact.Profile);
            }
            this.CloseWindow();
        }

        #endregion

        private void CloseWindow()
        {
            // Closes the window that WindowManager holds for this view model type.
            WindowManager.Instance.CloseWindow(typeof(ContactSelectViewModel));
        }

        private void CleanupWindow()
        {
            // Same as CloseWindow but passes true as the extra argument to
            // WindowManager.CloseWindow.
            WindowManager.Instance.CloseWindow(typeof(ContactSelectViewModel), true);
        }

        public ObservableCollection<Contact> AllContacts
        {
            get
            {
                return this._allContacts;
            }
        }

        public List<Profile> HideContacts
        {
            get
            {
                return this._hideContacts;
            }
        }

        public bool ButtonVisibile
        {
            get
            {
                return this.buttonVisibile;
            }
            set
            {
                SetValueAndRaiseEvent(ref buttonVisibile, value, () => this.ButtonVisibile, this.buttonVisibile);
            }
        }

        public bool NeedShowGroupMessage
        {
            get
            {
                return this.needShowGroupMessage;
            }
            set
            {
                SetValueAndRaiseEvent(ref needShowGroupMessage, value, () => this.NeedShowGroupMessage, this.needShowGroupMessage);
            }
        }

        public DialogType DialogType
        {
            get
            {
                return this.dialogType;
            }
            set
            {
                SetValueAndRaiseEvent(ref this.dialogType, value, () => this.DialogType, this.dialogType);
            }
        }

        public bool ButtonEnabled
        {
            get
            {
                return this.buttonEnabled;
            }
            set
            {
                SetValueAndRaiseEvent(ref this.buttonEnabled, value, () => this.ButtonEnabled, this.buttonEnabled);
            }
        }

        public string ButtonContent
        {
            get { return buttonContent; }
            set { SetValueAndRaiseEvent(ref this.buttonContent, value, () => this.ButtonContent, this.buttonContent); }
        }

        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                SetValueAndRaiseEvent(ref this.title, value, () => this.Title, this.title);
            }
        }
    }
}
