/*
 * Reads and writes the user's presence settings at the presence endpoint as two strings. It also
 * maps the manual availability string to and from Profile.ManualAvailabilityEnum. Setting the
 * value through the enum is only possible via the enum constructor, because the enum property's
 * setter is private.
 */
using System;

using RenveDex.Models.Serialization;
using RenveDex.Models.Attributes;
using System.Windows;

using RenveDex.ViewModels;
using RenveDex.Managers;

namespace RenveDex.Models
{
    [ResourceInfo("/presencesettings", ServiceEndpoint = Endpoint.PRESENCE)]
    public class PresenceSettings : EvmevoModel
    {
        /// <summary>
        /// Read from the nested PresenceSettings object, but written as a top-level key.
        /// </summary>
        [SerializeTo("ManualAvailability")]
        [StringDeserializeFrom("PresenceSettings/ManualAvailability")]
        public string ManualAvailability { get; set; }

        [SerializeTo("PresenceVisibility")]
        [StringDeserializeFrom("PresenceSettings/PresenceVisibility")]
        public string PresenceVisibility { get; set; }

        public PresenceSettings() { }

        public PresenceSettings(Profile.ManualAvailabilityEnum availability)
        {
            ManualAvailabilityEnum = availability;
        }

        public Profile.ManualAvailabilityEnum ManualAvailabilityEnum
        {
            get
            {
                // ManualAvailability must not be null here, because Equals is called on it.
                // Matching is exact and case-sensitive: "Available" and "Busy" map to their
                // members, and any other string, for example "busy", gives Automatic.
                if (ManualAvailability.Equals("Available"))
                {
                    return Profile.ManualAvailabilityEnum.Available;
                }
                else if (ManualAvailability.Equals("Busy"))
                {
                    return Profile.ManualAvailabilityEnum.Busy;
                }
                return Profile.ManualAvailabilityEnum.Automatic;
            }
            private set
            {
                // Automatic, and any value outside the three named members, is written as
                // "Automatic".
                switch (value)
                {
                    case Profile.ManualAvailabilityEnum.Available: ManualAvailability = "Available"; break;
                    case Profile.ManualAvailabilityEnum.Busy: ManualAvailability = "Busy"; break;
                    case Profile.ManualAvailabilityEnum.Automatic:
                    default: ManualAvailability = "Automatic"; break;
                }
            }
        }
    }
}
