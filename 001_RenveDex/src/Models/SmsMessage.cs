using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// Asks the server to text a phone number; BodyTo names the message template to send.
    /// </summary>
    [ResourceInfo("/sms_messages", RemoteType = "sms_message")]
    public class SmsMessage : EvmevoModel
    {
        [SerializeTo("to")]
        public string To { get; set; }

        [SerializeTo("body_to")]
        public string BodyTo { get; set; }
    }
}
