using System.Windows.Forms;

namespace RenveDex.Events
{
    /// <summary>
    /// The sign-in page loaded for automatic sign-in.
    /// </summary>
    public class WebBrowserAutoNavigationEvent : EvmevoBaseEvent
    {
        public HtmlDocument HtmlDoc { get; set; }
    }
}
