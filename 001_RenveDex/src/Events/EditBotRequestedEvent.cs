namespace RenveDex.Events
{
    /// <summary>
    /// The webhook edit window asks to rename this bot.
    /// </summary>
    public class EditBotRequestedEvent : EvmevoBaseEvent
    {
        public EditBotRequestedEvent(string botID, string botName)
        {
            BotID = botID;
            BotName = botName;
        }

        public string BotID { get; private set; }
        public string BotName { get; private set; }
    }
}
