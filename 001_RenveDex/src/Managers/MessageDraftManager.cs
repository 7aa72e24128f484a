/*
 * Saves unsent chat input and attachment paths for text conversations and chat rooms as one JSON
 * string in application settings, and restores them later by matching ids. GetMessageDraftAsJson
 * collects drafts from the window view model, and SaveMessageDraft stores and persists that
 * string. LoadMessageDraft and GetConversationMessageDraft parse the string back. The JSON keys
 * come from the property names of MessageDraft and MessageDraftContainer, so renaming those
 * properties stops drafts saved earlier from matching.
 */
using System.Collections.Generic;
using RenveDex.ViewModels;
using Newtonsoft.Json;
using System.Linq;

namespace RenveDex.Managers
{
    /// <summary>
    /// This manager is to manage all message draft save/load stuff
    /// </summary>
    public static class MessageDraftManager
    {
        internal enum ConversationType
        {
            Unknown,
            Text,
            Room
        }

        public static string GetMessageDraftAsJson(AppWindowViewModel vm)
        {
            // A conversation is kept only when it has an id and either an attachment or non-empty
            // input, so empty conversations add nothing to the JSON.
            IEnumerable<ConversationViewModel> textVm = vm.ActiveConversations.Where(conversation => conversation.Conversation.Id != null && (conversation.AttachFilePath != null || !string.IsNullOrEmpty(conversation.ChatInput)));
            // Room text comes from ChatInputBox when it exists and from ContentDraft otherwise;
            // the restore code below makes the same choice.
            IEnumerable<RoomViewModel> roomVm = vm.ActiveRooms.Where(room => room.AttachFilePath != null || (room.ChatInputBox != null ? !string.IsNullOrEmpty(room.ChatInputBox.Content) : !string.IsNullOrEmpty(room.ContentDraft)));

            // The Select queries are lazy and run during SerializeObject, so the JSON reflects the
            // view models at the moment of this call.
            return JsonConvert.SerializeObject(new MessageDraftContainer()
            {
                TextMessages = textVm.Select(conv => new MessageDraft(){ Id = conv.Conversation.Id, Content = conv.ChatInput, Attachment = conv.AttachFilePath }),
                ChatRoomMessages = roomVm.Select(room => new MessageDraft() { Id = room.ChatRoom.Id, Content = room.ChatInputBox != null ? room.ChatInputBox.Content : room.ContentDraft, Attachment = room.AttachFilePath }),
            });
        }
        /// <summary>
        /// Replaces the whole stored draft set and saves the configuration right away.
        /// </summary>
        public static void SaveMessageDraft(string json)
        {
            RenveDex.Managers.ConfigManager.AppSettings.MessageDraft = json;
            RenveDex.Managers.ConfigManager.Save();
        }

        /// <summary>
        /// Picks the overload by the exact type argument, so any T other than these two view model
        /// types does nothing. An empty or missing stored string also leaves the view models
        /// untouched.
        /// </summary>
        public static void LoadMessageDraft<T>(IEnumerable<T> viewModels)
        {
            if (viewModels == null) return;
            string json = ConfigManager.AppSettings.MessageDraft;
            if (!string.IsNullOrEmpty(json))
            {
                MessageDraftContainer container = JsonConvert.DeserializeObject<MessageDraftContainer>(json);
                if (typeof(T) == typeof(ConversationViewModel))
                {
                    SetMessageDraftFromContainer(viewModels as IEnumerable<ConversationViewModel>, container);
                }
                else if (typeof(T) == typeof(RoomViewModel))
                {
                    SetMessageDraftFromContainer(viewModels as IEnumerable<RoomViewModel>, container);
                }
            }
        }

        private static void SetMessageDraftFromContainer(IEnumerable<ConversationViewModel> convs, MessageDraftContainer container)
        {
            foreach (ConversationViewModel conv in convs)
            {
                // Conversations flagged IsNew never get a draft restored.
                if (!conv.Conversation.IsNew)
                {
                    // The first draft with an equal id wins; ids are compared as ordinal strings.
                    MessageDraft messageDraft = container.TextMessages.FirstOrDefault(draft => draft.Id == conv.Conversation.Id);
                    if (messageDraft != null)
                    {
                        conv.ChatInput = messageDraft.Content;
                        // The attachment is overwritten even when the draft has none, which clears
                        // any path already set.
                        conv.AttachFilePath = messageDraft.Attachment;
                    }
                }
            }
        }

        private static void SetMessageDraftFromContainer(IEnumerable<RoomViewModel> rooms, MessageDraftContainer container)
        {
            foreach (RoomViewModel room in rooms)
            {
                MessageDraft messageDraft = container.ChatRoomMessages.FirstOrDefault(draft => draft.Id == room.ChatRoom.Id);
                if (messageDraft != null)
                {
                    // Without an input box, the text goes to ContentDraft, matching how it was
                    // read when saving.
                    if (room.ChatInputBox == null)
                    {
                        room.ContentDraft = messageDraft.Content;
                    }
                    else
                    {
                        room.ChatInputBox.Content = messageDraft.Content;
                    }
                    room.AttachFilePath = messageDraft.Attachment;
                }
            }
        }

        /// <summary>
        /// Returns null for an empty id, when no drafts are stored, for the Unknown type, or when
        /// no id matches.
        /// </summary>
        internal static MessageDraft GetConversationMessageDraft(string conversationID, ConversationType convType)
        {
            if (string.IsNullOrEmpty(conversationID)) return null;

            MessageDraft convMessageDraft = null;
            string json = ConfigManager.AppSettings.MessageDraft;

            if (!string.IsNullOrEmpty(json))
            {
                MessageDraftContainer container = JsonConvert.DeserializeObject<MessageDraftContainer>(json);
                if (convType == ConversationType.Text)
                {
                    if (container != null && container.TextMessages != null)
                        convMessageDraft = container.TextMessages.FirstOrDefault(d => d.Id == conversationID);
                }
                else if (convType == ConversationType.Room)
                {
                    if (container != null && container.ChatRoomMessages != null)
                        convMessageDraft = container.ChatRoomMessages.FirstOrDefault(d => d.Id == conversationID);
                }
            }

            return convMessageDraft;
        }

        /// <summary>
        /// Serialized with Id, Content and Attachment as JSON keys.
        /// </summary>
        internal class MessageDraft
        {
            public string Id { get; set; }

            public string Content { get; set; }

            public string Attachment { get; set; }
        }

        /// <summary>
        /// TextMessages holds drafts for text conversations and ChatRoomMessages holds drafts for
        /// rooms; each is matched only against its own kind.
        /// </summary>
        internal class MessageDraftContainer
        {
            public IEnumerable<MessageDraft> TextMessages { get; set; }

            public IEnumerable<MessageDraft> ChatRoomMessages { get; set; }
        }
    }
}
