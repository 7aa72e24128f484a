/*
 * Offers a fixed set of email fields for inviting people, then sends one Invite per non-blank
 * field through the Invite repository and reports once every request has answered. A shared
 * counter and a concurrent bag gather the callbacks, and the last one to finish shows a summary.
 * If every address succeeded, it raises LoginCompletedEvent with the invited profiles; otherwise
 * it shows an invalid-address dialog and blanks the fields that did succeed. Skipping raises
 * LoginCompletedEvent with no invitees.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using AppLimit.NetSparkle;

namespace RenveDex.ViewModels
{
    public class InviteContactsViewModel : BaseViewModel
    {
        /// <summary>
        /// Number of email fields the constructor creates, and also the starting capacity of the
        /// invite list.
        /// </summary>
        private const int EMAIL_COUNT = 5;
        private List<EmailAddressItem> _emailAddresses = new List<EmailAddressItem>();
        public List<EmailAddressItem> EmailAddresses
        {
            get { return this._emailAddresses; }
        }

        ///
        /// Whether invitations are still being sent, the user is busy
        ///
        private bool _isNotBusy = true;
        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set { this.SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy); }
        }
        #region Commands

        public ICommand InviteContacts
        {
            get
            {
                return new DelegateCommand(OnInviteContacts, CanExecuteInviteContacts);
            }
        }

        /// <summary>
        /// Send email to the specified email addresses
        /// </summary>
        private void OnInviteContacts()
        {

            IsNotBusy = false;
            var toBeInvited = new List<Invite>(EMAIL_COUNT);
            foreach (var emailAddress in EmailAddresses)
            {
                if (!String.IsNullOrWhiteSpace(emailAddress.EmailAddress))
                {
                    // Create a new invite for this person
                    toBeInvited.Add(new Invite() { Profile = new Profile() { Email = emailAddress.EmailAddress } });
                }
            }
            // Counts down as requests answer, and only the callback that takes it to zero runs
            // signUpComplete.
            int inviting = toBeInvited.Count;

            // Holds the profiles returned by successful requests; a ConcurrentBag allows adds from
            // several threads at once.
            ConcurrentBag<Profile> invited = new ConcurrentBag<Profile>();
            Action signUpComplete = () =>
            {
                if (inviting == 0)
                {
                    if (invited.Any())
                    {
                        // Shown when at least one invite succeeded. The count fills the message,
                        // and the plural suffix resource is added unless the count is exactly 1,
                        // so 3 gets the suffix and 1 does not.
                        DialogHelper.Instance.ShowDialogEx(null,
                            Resources.InviteContactsViewModel_OnInviteContacts_Invitations_Sent,  // Title Bar
                            string.Format(Resources.InviteContactsViewModel_OnInviteContacts_, invited.Count, invited.Count != 1 ? Resources.InviteContactsViewModel_OnInviteContacts_s : ""), // Main Content
                            null, new[] { Resources.InviteContactsViewModel_OnInviteContacts_OK }, DialogHelper.InfoIcon);
                    }
                    // Example: three addresses entered and two accepted. The summary reports 2,
                    // then because 2 is not 3 the else branch runs and the two accepted fields are
                    // cleared, leaving only the rejected address for another try.
                    if (invited.Count == toBeInvited.Count)
                    { // All the emails passed
                        EventManager.Instance.Send(new LoginCompletedEvent
                        { // Show the friend in the contact list
                            IsNewlySignedUp = true,
                            PeopleInvited = invited.ToArray()
                        });
                    }
                    else
                    {
                        DialogHelper.Instance.ShowDialogEx(null,
                            Resources.InviteContactsViewModel_OnInviteContacts_Invalid_Email_Address, // Title Bar
                            Resources.InviteContactsViewModel_OnInviteContacts_Enter_a_valid_email_address_, // Main Content
                            null, new[] { Resources.InviteContactsViewModel_OnInviteContacts_OK }, DialogHelper.ErrorIcon);
                        // Clear the emails that were already invited
                        foreach (var emailAddress in EmailAddresses.Where(x => invited.Any(y => y.Email.Equals(x.EmailAddress, StringComparison.OrdinalIgnoreCase))))
                        {
                            // Fields are matched against the email on each returned profile,
                            // ignoring case.
                            emailAddress.EmailAddress = string.Empty;
                        }
                    }
                    IsNotBusy = true;

                }
            };
            // Send out an invite for each email
            foreach (var p in toBeInvited)
            {
                EvmevoRepository<Invite>.Instance.Create(p, ok =>
                {
                    invited.Add(ok.Profile);
                    // Interlocked.Decrement makes the decrement and the zero test one atomic step,
                    // so exactly one callback sees zero even if two answer at once.
                    if (Interlocked.Decrement(ref inviting) == 0)
                        signUpComplete();
                },
                error =>
                {
                    // A failed request still counts down, so the summary runs once every request
                    // has answered, whatever the outcome.
                    if (Interlocked.Decrement(ref inviting) == 0)
                        signUpComplete();
                },
                false);
            }
        }
        /// <summary>
        /// Skip invitations
        /// </summary>

        public ICommand SkipInvite
        {
            get
            {
                return new DelegateCommand(OnSkipInvite);
            }
        }

        /// <summary>
        /// Ends the invite step without inviting anyone, so the event carries no PeopleInvited.
        /// </summary>
        private void OnSkipInvite()
        {
            // Send event to say that we're finished
            EventManager.Instance.Send(new LoginCompletedEvent { IsNewlySignedUp = true });
        }

        /// <summary>
        /// Contacts can be invited to Evmevo if at least one email is entered
        /// </summary>
        public bool CanExecuteInviteContacts()
        {
            // For example, five fields that are empty or hold only spaces give false, and the
            // command stays disabled.
            return this.EmailAddresses.Any(emailItem => !String.IsNullOrWhiteSpace(emailItem.EmailAddress));
        }
        #endregion
        public InviteContactsViewModel()
        {
            // Fields are numbered from 1 for display, so the five items carry Number 1 through 5,
            // each starting with an empty address.
            EmailAddresses.Clear();
            for (int i = 0; i < EMAIL_COUNT; i++)
            {
                EmailAddresses.Add(new EmailAddressItem()
                {
                    Number = i + 1,
                    EmailAddress = string.Empty
                });
            }
        }

        /// <summary>
        /// One bound email field. Every set raises PropertyChanged, so clearing an address in
        /// signUpComplete also updates the form.
        /// </summary>
        public class EmailAddressItem : NotificationObject
        {
            public int Number { get; set; }

            private string _emailAddress;
            public string EmailAddress
            {
                get { return _emailAddress; }
                set
                {
                    _emailAddress = value;
                    this.RaisePropertyChanged(() => EmailAddress);
                }
            }
        }
    }
}
