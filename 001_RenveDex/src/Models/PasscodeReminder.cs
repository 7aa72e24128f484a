/*
 * Asks CCP to send a passcode reminder for Meeting to Profile. The path binds Meeting.Id, and the
 * body sends only Profile.Id as profile_id.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Models.Repositories;

namespace RenveDex.Models
{
    [ResourceInfo("/meetings/{Id}/passcode_reminder",
        ServiceEndpoint = Managers.Endpoint.CCP,
        URLParameterBindings = new string[] { "Id", "Meeting.Id" })]
    public class PasscodeReminder : EvmevoModel
    {
        [SerializeRefPropertyTo("Id", "profile_id")]
        public Profile Profile { get; set; }

        public Meeting Meeting { get; set; }

        private string deviceToken = string.Empty;

        // Nothing reaches the caller. Success only logs, and failure logs and then shows the
        // general error, because the method takes no callbacks.
        public void Create()
        {
            EvmevoRepository<PasscodeReminder>.Instance.Create(this, 
                (meeting) => LogManager.Instance.LogInfo("Passcode reminder sent to profile ", Id),
                (err) => 
                { 
                    LogManager.Instance.LogError("EvmevoRepository error when sending passcode reminder. Error: " + err.Message);
                    err.ShowGeneralError(true);
                },
                loadResponse: true);
        }
    }
}
