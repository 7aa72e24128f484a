/*
 * Contract to initialize, fetch via a Try pattern, and dispose of a chat client.
 */
using RenveDex.Chat;
using System;

namespace RenveDex.Managers
{
   public interface IChatClientManager : IDisposable
   {
      bool TryGetChatClient(out IChatClient chatClient);
      void InitChatClient();
   }
}
