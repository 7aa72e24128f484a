/*
 * Builds a display title for a text conversation from its receivers' full names.
 * GetGroupMessageName names at most three receivers through GetConversationName and puts the count
 * of the rest in participationInfo. A conversation with no receivers falls back to the new-message
 * resource or to its own display name.
 */
using System.Collections.Generic;
using System.Linq;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.Helpers
{
    public static class MessageNameHelper
    {
        public static void GetGroupMessageName(TextConversation conversation, ref string name, ref string participationInfo)
        {
            // A null conversation leaves both ref arguments untouched; otherwise participationInfo
            // is reset before anything else is done.
            if (conversation == null)
            {
                return;
            }

            var hasReceiver = conversation.Receivers != null && conversation.Receivers.Count > 0;
            participationInfo = string.Empty;
            if (!hasReceiver)
            {
                if (conversation.IsNew)
                {
                    name = Resources.GroupMessageNameHelper_GetGroupMessageName_New_Message;
                }
                else
                {
                    name = conversation.DisplayName;
                }
                return;
            }

            var receivers = conversation.Receivers.ToList();

            const int MaxReceivers = 3;
            // With five receivers, the first three in receiver order are named and
            // participationInfo becomes " + 2"; sorting by name happens only after this cut.
            if (receivers.Count > MaxReceivers)
            {
                name = GetConversationName(receivers.Take(MaxReceivers));
                participationInfo = string.Format(" + {0}", receivers.Count - MaxReceivers);
            }
            else
            {
                name = GetConversationName(receivers);
            }
        }

        public static string GetConversationName(IEnumerable<Profile> profiles)
        {
            var name = string.Empty;

            if (profiles == null)
            {
                return name;
            }

            // One profile gives its name alone. Two give "Abe & Cara" in name order, whatever the
            // input order, and three or more are comma-joined in name order. An empty sequence
            // falls to the default case and yields an empty string.
            switch (profiles.Count())
            {
                case 1:
                    name = profiles.Single().FullName;
                    break;
                case 2:
                    name = string.Join(" & ", profiles.OrderBy(x => x.FullName).Select(x => x.FullName));
                    break;
                default:
                    name = string.Join(", ", profiles.OrderBy(x => x.FullName).Select(x => x.FullName));
                    break;
            }

            return name;
        }
    }
}
