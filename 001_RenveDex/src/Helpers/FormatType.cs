/*
 * Kinds of text formatting, with None as the zero default.
 */
using System.Windows;

namespace RenveDex.Helpers
{
    /// <summary>
    /// formatter types
    /// </summary>
    public enum FormatType
    {
        None,
        Link,
        Emoji,
        Mention,
        Code
    }

}
