using System.Windows.Forms;

namespace RenveDex.Events
{
    /// <summary>
    /// The sign-in page loaded after an automatic sign-in attempt.
    /// </summary>
    public class WebBrowserAutoNavigationCheckEvent : EvmevoBaseEvent
    {
        public HtmlDocument HtmlDoc { get; set; }
    }
}
