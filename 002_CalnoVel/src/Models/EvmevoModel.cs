/*
 * Base model holding the id and uuid read from responses; Channel falls back to UUID until a
 * channel is set.
 */
using CalnoVel.Models.Serialization;

namespace CalnoVel.Models
{
    public class EvmevoModel
    {
        [StringDeserializeFrom("id")]
        public string Id { get; set; }

        protected string channel;
        [DeserializeFrom("channel")]
        public virtual string Channel
        {
            get { return channel ?? UUID; }
            set { channel = value; }
        }

        [DeserializeFrom("uuid")]
        public string UUID { get; set; }
    }
}
