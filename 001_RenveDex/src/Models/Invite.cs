/*
 * Invitation sent to the contact service at /invites. On send, only the Email of Profile goes out,
 * under the key email. The reply fills Profile, Id and Email.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using System;

namespace RenveDex.Models
{
    [ResourceInfo("/invites", 
        ServiceEndpoint = Managers.Endpoint.CONTACT, 
        RemoteType="profile")]
    public class Invite : EvmevoModel
    {
        [DeserializeFrom("profile"), SerializeRefPropertyTo("Email", "email")]
        public Profile Profile { get; set; }

        [DeserializeFrom("id")]
        public string Id { get; set; }

        [DeserializeFrom("email")]
        public string Email { get; set; }

        /// <summary>
        /// Passes loadResponse: true and leaves success and failure to the ok and err callbacks.
        /// </summary>
        public virtual void Create(Action<Invite> ok, Action<IEvmevoRepositoryError> err)
        {
            EvmevoRepository<Invite>.Instance.Create(this, ok, err, loadResponse: true);
        }
    }
}
