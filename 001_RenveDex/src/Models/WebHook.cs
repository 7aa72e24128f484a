/*
 * Webhook model whose factory copies the native webhook's ID, bot ID, room ID and URL directly.
 */
using RenveDex.Managers;
using RenveDex.Models.Serialization;
using RenveDex.Helpers;

namespace RenveDex.Models
{
    public class WebHook : EvmevoModel
    {
        public static WebHook CreateInstance(RenveDex.Bot.webhook_t webhook)
        {
            return new WebHook()
            {
                Id = webhook.webhook_id,
                BotId = webhook.bot_id,
                RoomId = webhook.room_id,
                Url = webhook.webhook_url
            };

        }

        [SerializeTo("client_uuid"), DeserializeFrom("client_uuid")]
        public string ClientUuid { get; set; }

        /// <summary>
        /// BotId, RoomId and Url carry no mapping attributes; only ClientUuid maps to a key in both
        /// directions.
        /// </summary>
        public string BotId { get; set; }

        public string RoomId { get; set; }

        public string Url { get; set; }
    }
}
