namespace RenveDex.Events
{
    /// <summary>
    /// The webhook edit window asks to create a bot with this name.
    /// </summary>
    public class NewBotRequestedEvent : EvmevoBaseEvent
    {
        public NewBotRequestedEvent(string botName)
        {
            BotName = botName;
        }

        public string BotName { get; private set; }
    }
}
