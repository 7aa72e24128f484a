namespace RenveDex.Models
{
    /// <summary>
    /// A search modifier offered in the search box, such as the contact or room prefix.
    /// </summary>
    public class Modifier
    {
        public string Content { get; set; }
        public bool IsVisible { get; set; }
    }
}
