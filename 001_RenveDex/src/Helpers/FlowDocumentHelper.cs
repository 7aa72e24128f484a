/*
 * Lists the text elements of one type, such as paragraphs or runs, that a range of a WPF flow
 * document touches.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace RenveDex.Helpers
{
    public static class FlowDocumentHelper
    {
        /// <summary>
        /// The distinct elements of type T that the range from start to end enters, in document order.
        /// </summary>
        public static IEnumerable<T> WalkTextRange<T>(FlowDocument document, TextPointer start, TextPointer end) where T : TextElement
        {
            var found = new List<T>();
            if (document == null || start == null || end == null)
            {
                return found;
            }
            // The walk steps forward by context positions up to and including end. At each stop
            // every TextElement ancestor is checked, so an element that encloses the whole range
            // is found too. The Contains check keeps each element once, in order of first meeting.
            for (var pointer = start; pointer != null && pointer.CompareTo(end) <= 0; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                for (DependencyObject element = pointer.Parent; element is TextElement; element = ((TextElement)element).Parent)
                {
                    var match = element as T;
                    if (match != null && !found.Contains(match))
                    {
                        found.Add(match);
                    }
                }
            }
            return found;
        }
    }
}
