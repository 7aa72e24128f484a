/*
 * Horizontal placement choices, with Default as the zero value.
 */
namespace RenveDex.Managers
{
    public enum HorizontalPosition
    {
        Default,
        Center,
        Right
    }
}
