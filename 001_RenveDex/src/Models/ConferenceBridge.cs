/*
 * Asks the server for a new exclusive conference bridge and hands back the created bridge, with
 * its meeting, passcode and join URL.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using System;

namespace RenveDex.Models
{
    [ResourceInfo("/exclusive_conference_bridges")]
    public class ConferenceBridge : EvmevoModel
    {
        [DeserializeFrom("meeting")]
        public Meeting Meeting { get; set; }

        [DeserializeFrom("passcode")]
        public string Passcode { get; set; }

        [DeserializeFrom("meeting_join_url")]
        public string MeetingJoinUrl
        {
            get;
            set;
        }

        public static void GenerateNew(Action<ConferenceBridge> ok, Action<IEvmevoRepositoryError> err = null)
        {
            // An empty bridge is created. ok receives whatever object the repository returns, and
            // err, when given, receives failures.
            EvmevoRepository<ConferenceBridge>.Instance.Create(new ConferenceBridge(), bridge => ok(bridge), err);
        }
    }
}
