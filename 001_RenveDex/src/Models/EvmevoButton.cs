namespace RenveDex.Controls
{
    /// <summary>
    /// A button of the custom dialog; Index is what the dialog reports when it is clicked.
    /// </summary>
    public class EvmevoButton
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public bool IsDefault { get; set; }
        public double Width { get; set; }
    }
}
