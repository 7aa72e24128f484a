/*
 * One feature flag read from the server, with its name, description and enabled state taken from
 * capitalized keys.
 */
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class Feature : EvmevoModel
    {
        [DeserializeFrom("Name")]
        public string Name { get; set; }

        [DeserializeFrom("Description")]
        public string Description { get; set; }

        [DeserializeFrom("Enabled")]
        public bool IsEnabled { get; set; }
    }
}
