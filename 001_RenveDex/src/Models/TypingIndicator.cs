/*
 * Two IJuggernautAction types that each carry only the Profile in From, so only their type tells
 * them apart.
 */
using RenveDex.Managers.Juggernaut;
using RenveDex.Models.Serialization;
using RenveDex.Managers;
using System.Linq.Expressions;

namespace RenveDex.Models
{
    public class TypingIndicatorOn : IJuggernautAction
    {
        public Profile From { get; set; }
    }

    public class TypingIndicatorOff : IJuggernautAction
    {
        public Profile From { get; set; }
    }
}
