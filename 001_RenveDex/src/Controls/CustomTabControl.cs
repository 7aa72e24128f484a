/*
 * A TabControl that differs from its base only in returning a GenericAutomationPeer for itself to
 * UI automation.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace RenveDex.Controls
{
    public class CustomTabControl : TabControl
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
