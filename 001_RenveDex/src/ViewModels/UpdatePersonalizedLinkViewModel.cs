/*
 * Edits the current user's personalized link name. The constructor loads the existing name, or an
 * empty string when there is no user or no vanity URL, and records it in originalName. Save sends
 * a create request for a VanityName only if the text differs from that original, and it closes the
 * window right after starting the request. Success shows a notice unless IsNewlyAdded is set.
 * Failures are matched against paywall, conference-bridge, too-short, invalid-syntax and taken
 * errors, each with its own dialog shown with a null owner.
 */
namespace RenveDex.ViewModels
{
    using Controls;
    using Helpers;
    using Managers;
    using Models;
    using Models.Repositories;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// View model for UpdatePersonalizedLinkWindow.
    /// </summary>
    public class UpdatePersonalizedLinkViewModel : BaseViewModel
    {
        private string _vanityName = string.Empty;

        /// <summary>
        /// The same message is used by both the too-short and the invalid-syntax dialogs.
        /// </summary>
        private string INVALID_LINK_MESSAGE = Properties.Resources.PersonalizedLink_INVALID_LINK_MESSAGE;

        /// <summary>
        /// Readonly and set once in the constructor, so Save compares against the name as it was
        /// when the view model was created.
        /// </summary>
        private readonly string originalName = string.Empty;

        private string _title = string.Empty;

        private bool _isNewlyAdded;

        private string _promptText = string.Empty;

        public string VanityName
        {
            get
            {
                return _vanityName;
            }
            set
            {
                SetValueAndRaiseEvent(ref _vanityName, value, () => VanityName);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                SetValueAndRaiseEvent(ref _title, value, () => Title);
            }
        }

        public string PromptText
        {
            get
            {
                return _promptText;
            }

            set
            {
                SetValueAndRaiseEvent(ref _promptText, value, () => PromptText);
            }
        }

        /// <summary>
        /// Asks UserManager again on every read; nothing here keeps the profile.
        /// </summary>
        public Profile CurrentUser
        {
            get
            {
                return UserManager.Instance.GetUser();
            }
        }

        public bool IsNewlyAdded
        {
            get
            {
                return _isNewlyAdded;
            }

            set
            {
                SetValueAndRaiseEvent(ref _isNewlyAdded, value, () => IsNewlyAdded);
            }
        }

        public UpdatePersonalizedLinkViewModel(string title, string prompt, bool isNewlyAdded = false)
        {
            Title = title;
            PromptText = prompt;
            IsNewlyAdded = isNewlyAdded;
            Profile currentUser = UserManager.Instance.GetUser();
            if (currentUser != null)
            {
                VanityName vanityName = currentUser.VanityName;
                // Uses the stored name only when HasVanityUrl is true; otherwise the field starts
                // empty.
                VanityName = currentUser.HasVanityUrl ? vanityName.Name : string.Empty;
            }

            // Taken after VanityName is set, so saving an unchanged field skips the repository
            // call. With no user, both values are empty strings.
            originalName = VanityName;
        }

        public ICommand CloseWindowCommand
        {
            get
            {
                return new DelegateCommand(CloseWindow);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return new DelegateCommand(SavePersonalizedLink, CanExecuteSave);
            }
        }

        private bool CanExecuteSave()
        {
            // A whitespace-only name such as "  " disables Save. A name like " a" passes and is
            // sent as typed.
            return !string.IsNullOrWhiteSpace(VanityName);
        }

        private void CloseWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(UpdatePersonalizedLinkViewModel), false);
        }

        private void SavePersonalizedLink()
        {
            // The != on strings compares values, so saving an unchanged name sends nothing and
            // only closes the window.
            if(originalName != VanityName)
            {
                Models.VanityName name = new Models.VanityName() { Name = VanityName };
                EvmevoRepository<Models.VanityName>.Instance.Create(name,
                    (Models.VanityName ok) =>
                    {
                        // A newly added link gets no success dialog. An edited one gets the
                        // changed notice, passed as the fourth argument with empty content.
                        if(!IsNewlyAdded)
                        {
                            DialogHelper.Instance.ShowDialogEx(
                                  null,
                                  Properties.Resources.PersonalizedLink_ChangedErr,
                                  string.Empty,
                                  Properties.Resources.PersonalizedLink_ChangeErrString,
                                  new string[] { "OK" },
                                  DialogHelper.InfoIcon); 
                        }
                        
                    },
                    (IEvmevoRepositoryError err) =>
                    {
                        // The checks run in order, and each match returns, so at most one dialog
                        // appears. An error that matches none of the five shows nothing.
                        if (err.IsPaywallDisabledError())
                        {
                            PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Properties.Resources.PersonalizedLink_EvmevoProRequired);
                            return;
                        }

                        if(Models.VanityName.IsVanityNameConferenceBridgeDisabledError(err))
                        {
                            DialogHelper.Instance.ShowDialogEx(
                                null,
                                Properties.Resources.EditMembersViewModel_OnRemoveMembers_Error,
                                Properties.Resources.PersonalizedLink_ErrConfBridge,
                                null,
                                new string[] { Properties.Resources.RoomViewModel_DoSend_OK }, DialogHelper.WarningIcon);
                            return;
                        }

                        if(Models.VanityName.IsVanityNameTooShortError(err))
                        {
                            DialogHelper.Instance.ShowDialogEx(
                                null,
                                Properties.Resources.PersonalizedLink_Invalid_Title,
                                INVALID_LINK_MESSAGE,
                                null,
                                new string[] { Properties.Resources.RoomViewModel_DoSend_OK }, DialogHelper.WarningIcon);
                            return;
                        }

                        if(Models.VanityName.IsVanityNameInvalidSyntaxError(err))
                        {
                            DialogHelper.Instance.ShowDialogEx(
                                 null,
                                 Properties.Resources.PersonalizedLink_Invalid_Title,
                                  INVALID_LINK_MESSAGE, 
                                 null, 
                                 new string[] { Properties.Resources.RoomViewModel_DoSend_OK }, DialogHelper.WarningIcon);
                            return;
                        }

                        if(Models.VanityName.IsVanityNameTakenEror(err))
                        {
                            // The message is formatted with the current VanityName, so a taken
                            // name "team" appears in the text as "team".
                            DialogHelper.Instance.ShowDialogEx(
                                null, 
                                Properties.Resources.PersonalizedLink_ErrNotAvailable, 
                                string.Format(Properties.Resources.PersonalizedLink_ErrNotAvailableString, VanityName), 
                                null,
                                new string[] { Properties.Resources.RoomViewModel_DoSend_OK }, 
                                DialogHelper.WarningIcon);
                        }
                    }, true);
            }

            // Reached on every path: for unchanged names, and right after a create request starts
            // rather than inside its callbacks.
            CloseWindow();
        }
    }
}
