/*
 * Messaging section of the service config, holding the messaging REST URL.
 */
using Newtonsoft.Json;

using RenveDex.Models.Serialization;


namespace RenveDex.Models
{
    public class MessagingConfig : EvmevoModel
    {
        [DeserializeFrom("RestUrl")]
        public string RestUrl { get; set; }
    }
}
