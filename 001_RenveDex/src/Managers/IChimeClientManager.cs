/*
 * Gives access to the native services client and the chat, bot and meeting clients.
 * InitChimeClient takes a config, a session token and a flag for the bot client. Each Try method
 * reports availability through its bool result.
 */
using RenveDex.Bot;
using RenveDex.Chat;
using RenveDex.ChimeServices;
using RenveDex.Meetings;
using System;

namespace RenveDex.Managers
{
    public interface IChimeClientManager : IDisposable
    {
        ChimeServicesClient ChimeServicesClient { get; }
        bool TryGetChimeClient(out ChimeServicesClient chimeServiceClient);
        bool TryGetChatClient(out IChatClient chatClient);
        bool TryGetBotClient(out BotClient botClient);
        bool TryGetMeetingClient(out IMeetingClient meetingClient);
        void InitChimeClient(string config, string sessionToken, bool initBotClient);
    }
}
