/*
 * Wraps a Libnotification with its formatted content and audio and require-interaction flags;
 * every key starts with an underscore, as Libnotification's keys do.
 */
using Newtonsoft.Json;
using RenveDex.Managers;
using RenveDex.Helpers;

namespace RenveDex.Models
{
    public class ExpressNotification
    {
        [JsonProperty("_libNotification")]
        public Libnotification LibNotification { get; set; }

        [JsonProperty("_formattedContent")]
        public string FormattedContent { get; set; }

        [JsonProperty("_audio")]
        public bool Audio { get; set; }

        [JsonProperty("_requireInteraction")]
        public bool RequireInteraction { get; set; }
    }
}
