using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Asks for the audio-choice popup of a meeting that is being answered.
    /// </summary>
    public class AnswerCallEvent : EvmevoBaseEvent
    {
        public Meeting Meeting { get; set; }
        public string Title { get; set; }
    }
}
