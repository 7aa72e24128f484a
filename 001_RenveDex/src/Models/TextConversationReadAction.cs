/*
 * Marks one conversation read by creating this action through the repository. ResourceInfo binds
 * the URL id to TextConversation.Id, so TextConversation must be set before Do runs.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Managers;
using System;

namespace RenveDex.Models
{
    /// <summary>
    /// Posting to this resource marks the bound conversation read; the id in the URL comes from
    /// TextConversation.Id.
    /// </summary>
    [ResourceInfo("/text_conversations/{text_conversation_id}/read", RemoteType = "text_conversation", URLParameterBindings = new string[] { "text_conversation_id", "TextConversation.Id" })]
    public class TextConversationReadAction : EvmevoModel
    {
        public TextConversationReadAction()
        {
        }

        public TextConversationReadAction(TextConversation conversation)
        {
            this.TextConversation = conversation;
        }

        public void Do(Action ok = null)
        {
            // This runs asynchronously. On success it logs and then calls ok if one was given. On
            // failure it logs and shows the general error, and ok is not called.
            EvmevoRepository<TextConversationReadAction>.Instance.Create(this,
            (TextConversationReadAction result) =>
            {
                LogManager.Instance.LogInfo("Mark text conversation ", TextConversation.Id, " read successfully");
                if (ok != null)
                {
                    ok();
                }
            },
            (IEvmevoRepositoryError error) =>
            {
                LogManager.Instance.LogError("Error marking text conversation read..." + error.Message);
                error.ShowGeneralError();
            }, true);
        }

        public TextConversation TextConversation { get; set; }
    }
}
