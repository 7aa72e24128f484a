/*
 * Bot model whose factory copies bot_id and converts the native UTF-8 display name through
 * NativeHelper.
 */
using RenveDex.Managers;
using RenveDex.Models.Serialization;
using RenveDex.Helpers;

namespace RenveDex.Models
{
    public class Bot : EvmevoModel
    {
        public static Bot CreateInstance(RenveDex.Bot.bot_t bot)
        {
            // ClientUuid is left unset by this factory.
            return new Bot()
            {
                Id = bot.bot_id,
                DisplayName = NativeHelper.StringFromNativeUtf8(bot.display_name)
            };

        }

        [SerializeTo("client_uuid"), DeserializeFrom("client_uuid")]
        public string ClientUuid { get; set; }

        [SerializeTo("DisplayName"), DeserializeFrom("DisplayName")]
        public string DisplayName { get; set; }
    }
}
