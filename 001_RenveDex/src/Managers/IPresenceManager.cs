/*
 * Tracks presence per profile id. Updates come from a Profile or a Presence, with force defaulting
 * to false, and GetPresence returns a nullable availability. UpdatePresences takes a list of ids,
 * and Clear empties the tracked state.
 */
using RenveDex.Models;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using RenveDex.Models.Repositories;
using RenveDex.Helpers;

namespace RenveDex.Managers
{
    public interface IPresenceManager
    {
        void UpdateProfilePresence(Profile profile);
        void UpdateProfilePresence(Presence status, bool force = false);
        Nullable<Profile.AvailabilityEnum> GetPresence(string id);
        Presence GetProfileInfo(string id);
        void Clear();
        void UpdatePresences(List<string> profileIDs);
    }
}
