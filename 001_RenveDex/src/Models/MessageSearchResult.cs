/*
 * Turns a native search hit into a result row plus a parsed message of the matching kind. Both
 * objects get the same parent and target fields, so either one leads back to the hit.
 */
using RenveDex.Chat;
using RenveDex.Helpers;

namespace RenveDex.Models
{
    /// <summary>
    /// One search hit; ParsedMessage is the hit as a TextMessage or a ChatRoomMessage, depending on
    /// where it was found. As a query it carries the searched text and page.
    /// </summary>
    public class MessageSearchResult : AbstractMessage
    {
        public AbstractMessage ParsedMessage { get; set; }

        public string SearchingContent { get; set; }

        public int SearchingPage { get; set; }

        public static MessageSearchResult CreateInstance(search_message_result_t searchMessage)
        {
            // A hit whose parent type is a room becomes a ChatRoomMessage, and a hit under any
            // other parent type is parsed as a TextMessage.
            AbstractMessage parsed = searchMessage.parent_type == resource_type_t.room_resource_type
                ? (AbstractMessage)ChatRoomMessage.CreateInstance(searchMessage)
                : TextMessage.CreateInstance(searchMessage);
            // Id and TargetId both hold the hit's message id. Content, sender, attachment and time
            // are taken from the parsed message rather than read again from the native struct.
            var result = new MessageSearchResult
            {
                Id = searchMessage.message_id,
                Content = parsed.Content,
                ProfileId = parsed.ProfileId,
                Profile = parsed.Profile,
                Attachment = parsed.Attachment,
                CreatedAt = parsed.CreatedAt,
                IsResult = true,
                DisplayName = NativeHelper.StringFromNativeUtf8(searchMessage.name),
                ParentId = searchMessage.parent_id,
                ParentType = searchMessage.parent_type,
                TargetId = searchMessage.message_id,
                TargetType = resource_type_t.message_resource_type,
                ParsedMessage = parsed
            };
            // Copies the location fields onto the parsed message as well, so code that opens
            // ParsedMessage sees the same display name, parent and target as the result row.
            parsed.DisplayName = result.DisplayName;
            parsed.ParentId = result.ParentId;
            parsed.ParentType = result.ParentType;
            parsed.TargetId = result.TargetId;
            parsed.TargetType = result.TargetType;
            return result;
        }
    }
}
