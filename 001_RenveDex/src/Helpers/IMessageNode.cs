/*
 * Renders a message fragment by appending WPF inline elements to a given InlineCollection.
 */
using System.Windows.Documents;

namespace RenveDex.Helpers
{
    public interface IMessageNode
    {
        void AddToInlines(InlineCollection inlines);

    }
}
