using System;
using System.Collections.Generic;
using System.Linq;
using CalnoVel.Models;
using CalnoVel.Models.Repositories;
using CalnoVel.ViewModels;
using ConferencePinType = RenveDex.Models.ConferencePinType;

namespace CalnoVel.Helpers
{
    /// <summary>
    /// Dial-in defaults and the invitation text of a meeting, for the add-in's own models.
    /// </summary>
    public static class MeetingPinHelper
    {
        public static DialIn GetDefaultTollDialIn(List<DialIn> dialInNumbers)
        {
            return dialInNumbers.FirstOrDefault(x => !x.DisplayString.StartsWith(DialInViewModel.UsTollFreeDisplay, StringComparison.OrdinalIgnoreCase) && x.DisplayString.StartsWith(DialInViewModel.UsDialinDisplay, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Number));
        }

        public static DialIn GetDefaultTollFreeDialIn(List<DialIn> dialInNumbers)
        {
            return dialInNumbers.FirstOrDefault(x => x.DisplayString.StartsWith(DialInViewModel.UsTollFreeDisplay, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Number));
        }

        /// <summary>
        /// Asks the server for the invitation of the organizer's personal or a one-time meeting, with
        /// the preferred dial-ins when they are to be shown; ok gets the invitation text and the
        /// scheduling addresses.
        /// </summary>
        public static void GetMeetingInformation(string organizerProfileId, bool isProvidedDialinChecked, bool showVtc, List<ConferenceInviteDialin> preferredDialins, bool isOneTimePin, Action<string, List<string>> ok, Action<string> error)
        {
            var invite = new ConferenceInvite
            {
                OrganizerProfileId = organizerProfileId,
                ConferencePinType = isOneTimePin ? ConferencePinType.Conference : ConferencePinType.Personal,
                PreferredDialins = isProvidedDialinChecked ? preferredDialins : new List<ConferenceInviteDialin>(),
                ShowVTCInfo = showVtc
            };
            EvmevoRepository<ConferenceInvite>.Instance.Create(invite,
                result => ok(result.InviteText, result.SchedulingEmailAddresses ?? new List<string>()),
                (IEvmevoRepositoryError err) => error(err.Message),
                true);
        }
    }
}
