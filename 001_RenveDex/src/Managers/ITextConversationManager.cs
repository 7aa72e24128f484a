/*
 * Declares the conversation operations the text chat layer calls. Incoming pushes and receipts
 * enter through the Handle methods. Conversations are looked up or created as
 * ConversationViewModel instances, and read, favorite, mute and unread state is changed per
 * conversation. Favorites, profile lookups and starting a conversation report completion through
 * callbacks rather than return values.
 */
using RenveDex.Chat;
using RenveDex.Events;
using RenveDex.ViewModels;
using System;
using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Managers
{
	public interface ITextConversationManager
	{
        List<ConversationViewModel> GetConversationViewModels();
        void HandleMessagePush(IncomingChatEvent arg);
		void HandleMessageReceiptEvent(MessageReceiptEvent arg);
		void HandleConversationPush(TextConversation conv, bool keepPosition);
		/// <summary>
		/// A call with only a conversation ID, or with an ID plus a conversation, binds to this
		/// overload; the other overload is chosen only when an out argument is written.
		/// </summary>
		ConversationViewModel GetOrAddConversation(string convId, TextConversation updateConv = null);
		ConversationViewModel GetOrAddConversation(string convId, TextConversation updateConv, out bool isNewVM);
		ConversationViewModel GetViewModelForProfile(RenveDex.Models.Profile receiver);
		/// <summary>
		/// Unlike GetViewModelForProfile, the result arrives through the ok callback instead of
		/// being returned.
		/// </summary>
		void GetViewModelForProfileEx(RenveDex.Models.Profile receiver, Action<ConversationViewModel> ok);
		void CleanupConversationViewModels();
		void BackgroundsApp();
		bool AddAndRemoveOthers(ConversationViewModel conversationViewModel);
		void HideActiveConversation(TextConversation conv);
		void LoadRecentConversations(IChatClient chatClient, List<TextConversation> conversations, HashSet<string> myContacts = null);
		void LoadFavoriteConversations(IChatClient chatClient, List<TextConversation> list, HashSet<string> myContacts = null);
        TextConversation GetConversation(TextMessage message);
        TextConversation GetConversation(string[] receiverIds);
        void MarkConversationMessageAsRead(TextMessage message, ConversationViewModel messageConv = null);
        void MarkConversationAsFavorite(TextConversation conversation, Action<bool> succeeded = null);
        void RemoveConversationFromFavorites(TextConversation conversation, Action<bool> succeeded = null);
        void StartConversation(string[] profileIDs, Action<ConversationViewModel> completed, bool notifyChanges = true
			, HashSet<string> myContacts = null, ConversationViewModel conversationVM = null);
		bool AreMembersOfConversation(string[] receiverIds, TextConversation conversation);
        void UpdateConversationMuteOption(string convID, ConversationMuteOption muteOption);
        void UpdateConversation(TextConversation conversation);
        Dictionary<string, int> GetUnreadCounts();
    }
}
