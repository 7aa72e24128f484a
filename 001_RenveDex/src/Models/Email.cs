/*
 * Models one e-mail address of the signed-in user on the /emails resource. Only Address and
 * Primary are serialized, so the verified and pending flags come from the server alone.
 */
using System;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// One e-mail address of the signed-in user. Pending marks an address still being added.
    /// </summary>
    [ResourceInfo("/emails", RemoteType = "email")]
    public class Email : EvmevoModel
    {
        public Email()
        {
        }

        public Email(string address)
        {
            Address = address;
        }

        [DeserializeFrom("address")]
        [SerializeTo("address")]
        public string Address { get; set; }

        [DeserializeFrom("primary")]
        [SerializeTo("primary")]
        public bool Primary { get; set; }

        [DeserializeFrom("verified")]
        public bool IsVerified { get; set; }

        [DeserializeFrom("pending")]
        public bool Pending { get; set; }

        /// <summary>
        /// Sends a new Email that carries only this address's id, Address and Primary = true. This
        /// instance is not changed here, and the updated record arrives through ok.
        /// </summary>
        public void MakePrimary(Action<Email> ok, Action<IEvmevoRepositoryError> error)
        {
            var update = new Email(Address) { Id = Id, Primary = true };
            EvmevoRepository<Email>.Instance.Update(update, ok, error);
        }
    }
}
