/*
 * A RichTextBox that differs from its base only in returning a GenericAutomationPeer for itself to
 * UI automation.
 */
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace RenveDex.Controls
{
    public class CustomRichTextBox2 : RichTextBox
    {
        #region OnCreateAutomationPeer
        /// <summary>
        /// For testing
        /// </summary>
        /// <returns></returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GenericAutomationPeer(this);
        }
        #endregion // OnCreateAutomationPeer
    }
}
