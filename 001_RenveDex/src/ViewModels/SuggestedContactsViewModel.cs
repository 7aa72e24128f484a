/*
 * Shows a list of suggested contacts and lets the user invite or dismiss each one. The constructor
 * copies the given contacts into an observable collection, and Contacts exposes that same
 * instance. Both per-contact commands mark the contact busy with a status text and send a create
 * request. The success or error callback then updates the text and the busy flag. A contact's
 * IsBusy has three states: true while a request runs, false when it has finished, and null after a
 * failure.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace RenveDex.ViewModels
{
	public class SuggestedContactsViewModel : BaseViewModel
	{
        private bool _isBusy;
        public readonly ObservableCollection<SuggestedContact> _contacts = new ObservableCollection<SuggestedContact>();

        /// <summary>
        /// contacts must not be null, because iterating it would throw. The list itself is not
        /// kept, so later changes to it do not appear.
        /// </summary>
        public SuggestedContactsViewModel(IList<SuggestedContact> contacts)
        {
            foreach (var contact in contacts)
            {
                _contacts.Add(contact);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetValueAndRaiseEvent(ref _isBusy, value, (() => IsBusy)); }
        }

        public ObservableCollection<SuggestedContact> Contacts
        {
            get
            {
                return _contacts;
            }
        }

        public ICommand CloseWindowCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    WindowManager.Instance.CloseWindow(typeof(SuggestedContactsViewModel));
                });
            }
        }

        public ICommand InviteToEvmevoCommand
        {
            get
            {
                return new DelegateCommandWithParam<SuggestedContact>((SuggestedContact contact) =>
                {
                    contact.Tips = "Invitation sending...";
                    contact.IsBusy = true;

                    var invitation = new Invite()
                    {
                        Profile = new Profile() { Email = contact.Email }
                    };

                    // The invite carries only the email. On success, the profile on the returned
                    // invite is announced in a ContactSelectedEvent queued through UIRunner.
                    invitation.Create(inv =>
                    {
                        contact.Tips = "Invitation sent";
                        contact.IsBusy = false;

                        LogManager.Instance.LogInfo("SuggestedContactsViewModel: Successfully invited person : ", inv.Id);
                        UIRunner.Instance.BeginInvoke(() => EventManager.Instance.Send(new ContactSelectedEvent(new[] { inv.Profile })));
                    }, (err) =>
                    {
                        LogManager.Instance.LogError("Error inviting person..." + err.Message);
                        contact.Tips = "Failed, please retry";
                        // Setting null instead of false separates a failed request from a finished
                        // one.
                        contact.IsBusy = null;
                    });
                });
            }
        }

        public ICommand RemoveSuggestedContactCommand
        {
            get
            {
                return new DelegateCommandWithParam<SuggestedContact>((SuggestedContact contact) =>
                {
                    contact.Tips = "Removing...";
                    contact.IsBusy = true;

                    // Dismissal only records a rejection for the contact's Id. The contact stays
                    // in Contacts and just shows the Removed text.
                    var rejectionContact = new RejectedContactSuggestion
                    {
                        Profile_Id = contact.Id
                    };

                    EvmevoRepository<RejectedContactSuggestion>.Instance.Create(rejectionContact, (ok) =>
                    {
                        contact.Tips = "Removed";
                        contact.IsBusy = false;
                        LogManager.Instance.LogInfo("SuggestedContactsViewModel: Successfully rejected suggested contact : ", contact.Id);
                    }, (err) =>
                    {
                        LogManager.Instance.LogError("Error rejecting suggested contact..." + err.Message);
                        contact.Tips = "Failed, please retry";
                        contact.IsBusy = null;
                    });
                });
            }
        }
	}
}
