/*
 * Models availability data from the presence endpoint. Presence holds one profile's status along
 * with optional free and busy times. ProfilePresences holds a list of these as one response.
 * Presence equality compares all four values, so two records for the same profile differ whenever
 * either time changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Managers;


namespace RenveDex.Models
{
    /// <summary>
    /// Presence data for a profile
    /// </summary>
    [ResourceInfo("/presence", RemoteType = "presence", ServiceEndpoint = Endpoint.PRESENCE)]
    public class Presence :EvmevoModel, IEquatable<Presence>
    {
        [StringDeserializeFrom("ProfileId")]
        public string ProfileId { get; set; }

        [DeserializeFrom("Availability")]
        public Profile.AvailabilityEnum PresenceStatus { get; set; }

        [DeserializeFrom("free_at")]
        public DateTime? FreeAt { get; set; }

        [DeserializeFrom("busy_at")]
        public DateTime? BusyAt { get; set; }
        
        public bool Equals(Presence other)
        {
            // Nullable times count as equal when both are null. A null other always gives false.
            if (other != null && this.ProfileId == other.ProfileId && this.PresenceStatus == other.PresenceStatus && this.FreeAt == other.FreeAt && this.BusyAt == other.BusyAt)
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a Presence becomes null through the as cast, which gives
            // false.
            return this.Equals(obj as Presence);
        }
    }

    /// <summary>
    /// coming from websocket, or from a single get with comma-separate profile ids given
    /// </summary>
    [ResourceInfo("/presence", RemoteType = "presence", ServiceEndpoint = Endpoint.PRESENCE)]
    public class ProfilePresences : EvmevoModel
    {
        /// <summary>
        /// Name of the request parameter that carries the profile ids to look up.
        /// </summary>
        public const string ProfileIdsParameter = "profile-ids";

        [DeserializeFrom("Presences")]
        public List<Presence> Presences { get; set; }
    }
}
