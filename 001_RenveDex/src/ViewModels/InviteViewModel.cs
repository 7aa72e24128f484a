/*
 * Invites a single person by email. The constructor starts loading contact suggestions and enables
 * the Suggestions button when they arrive; opening suggestions closes this window, then shows
 * either a suggested-contacts window or an information dialog. CreateInvite rejects an empty
 * address or the user's own email, sends an Invite and closes the window without waiting for a
 * reply. The success and failure callbacks then show their own dialogs, and success also raises
 * ContactUpdateEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using RenveDex.ViewModels;

namespace RenveDex.ViewModels
{
    public class InviteViewModel : BaseViewModel
    {
        public string _email;
        /// <summary>
        /// Stays null until the suggestion request succeeds; a failure is only logged, so the field
        /// can remain null.
        /// </summary>
        private List<SuggestedContact> _suggestedContacts;
        private bool _isSuggestedContactsEnabled;

        public InviteViewModel()
        {
            CloseInviteWindowCommand = new DelegateCommand(CloseInviteWindow);
            // Created without a can-execute check, so CreateInvite tests CanExecute itself and
            // returns early.
            CreateInviteCommand = new DelegateCommand(CreateInvite);

            // The Suggestions button turns on once the suggestions have loaded.
            EvmevoRepository<ContactSuggestion>.Instance.Get(null, null, ok =>
            {
                _suggestedContacts = ok.Suggestions;
                IsSuggestedContactsEnabled = true;
            },
            err => LogManager.Instance.LogError("InviteViewModel: Failed to get suggested contacts: " + err.Message));
        }

        /// <summary>
        /// Empty or null text fails, but whitespace-only text passes, because IsNullOrEmpty is
        /// used.
        /// </summary>
        private bool CanExecute()
        {
            return !string.IsNullOrEmpty(Email);
        }

        public string Email
        {
            get { return _email; }
            set { this.SetValueAndRaiseEvent(ref _email, value, () => Email); }
        }

        public bool IsSuggestedContactsEnabled
        {
            get{ return _isSuggestedContactsEnabled;}
            set { this.SetValueAndRaiseEvent(ref _isSuggestedContactsEnabled, value, () =>IsSuggestedContactsEnabled);}
        }

        public ICommand CloseInviteWindowCommand { get; private set; }
        public ICommand CreateInviteCommand { get; private set; }

        public ICommand OpenSuggestionsCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    CloseInviteWindow();
                    // A null list (not yet loaded, or the load failed) and an empty list both lead
                    // to the information dialog.
                    if (_suggestedContacts != null && _suggestedContacts.Count > 0)
                    {
                        WindowManager.Instance.ShowModalWindow(typeof(SuggestedContactsViewModel),
                            viewModel: new SuggestedContactsViewModel(_suggestedContacts));
                    }
                    else
                    {
                        DialogHelper.Instance.ShowDialogEx(null, "People You May Know",
                            "There are currently no people that we can suggest to invite.",
                            null,
                            new[]{"OK"},
                            DialogHelper.InfoIcon);
                    }
                });

            }
        }

        private void CloseInviteWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(InviteViewModel));
        }

        private void CreateInvite()
        {
            if (!CanExecute())
            {
                return;
            }

            Profile user = UserManager.Instance.GetUser();
            // An exact, case-sensitive string match against the stored email; when no user is
            // returned, this check is skipped.
            if (user != null && user.Email == _email)
            {
                DialogHelper.Instance.ShowDialogEx(this, Resources.InviteContactAddError, Resources.InviteContactAddSelfErrorMessage,
                    null, new[] { "OK" }, DialogHelper.ErrorIcon);
                return;
            }

            Invite invite = new Invite()
            {
              Profile = new Profile()
                    { 
                        Email = Email 
                    },             
            };

           // Create works through callbacks, and the window is closed right after this call
           // without waiting for either of them.
           invite.Create(inv =>
            {
                LogManager.Instance.LogInfo("InviteViewModel: Successfully invited person: ", inv.Id);
                var btnTexts = new[] { "OK" };
                // Fills the resource's placeholders with the invited address and
                // Environment.NewLine.
                string message = string.Format(Resources.InviteContactRequestSentMessage, _email, Environment.NewLine);
                DialogHelper.Instance.ShowDialogEx(this, 
                                                   Resources.InviteContactSuccessful, 
                                                   message, 
                                                   string.Empty, 
                                                   btnTexts,
                                                   DialogHelper.InfoIcon, ret => 
                                                       {
                                                       }
                );
                // Tells listeners the invited person is now a contact, passing the returned
                // invite's Id as ProfileId.
                EventManager.Instance.Send(new Events.ContactUpdateEvent
                    {
                        IsMyContact = true,
                        ProfileId = inv.Id
                    });
                           

            },
                           err =>
                           {
                               LogManager.Instance.LogError("Error inviting person..." + err.Message);
                               // 422 is for the scenario where you "sign up" with an email that is already in use locally or on the server.
                               // 400 is for the scenario where the email is blatantly invalid (e.g. name@somewhere).
                               if (err.Code == 422 || err.Code == 400)
                               {                                   
                                   DialogHelper.Instance.ShowDialogEx(this, Resources.InviteContactsViewModel_OnInviteContacts_Invalid_Email_Address, Resources.InviteContactsViewModel_OnInviteContacts_Enter_a_valid_email_address_, null, new[] { "OK" }, DialogHelper.ErrorIcon);
                               }
                               else
                               {
                              	// For any other code, a role-permission refusal gets its own
                              	// dialog and the return skips the general error; every other
                              	// failure falls through to ShowGeneralError.
                              	if (err.IsRolePermissionDisabled())
                                {
                                    RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.AppWindowViewModel_LaunchInvitetWindow_Your_administrator_has_disabled_the_ability_to_add_a_contact_);
                                    return;
                                }
                                err.ShowGeneralError();
                            }
                           });
            CloseInviteWindow();
        }
    }
}
