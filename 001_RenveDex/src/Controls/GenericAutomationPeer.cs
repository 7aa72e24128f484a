using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace RenveDex.Controls
{
    /// <summary>
    /// A generic AutomationPeer that will automatically expose all child controls.
    /// </summary>
    public class GenericAutomationPeer : UIElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public GenericAutomationPeer(UIElement owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Overridden so we handle child controls of this owner.
        /// </summary>
        /// <returns>An AutomationPeer collection for this owner and all children controls.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            try
            {
                List<AutomationPeer> resultantPeers = base.GetChildrenCore();
                if (resultantPeers == null)
                {
                    // When the base returns null, no visual children are searched either.
                    return new List<AutomationPeer>();
                }

                // get children UIElements
                foreach (AutomationPeer childPeer in GetChildPeers(Owner))
                {
                    if (!resultantPeers.Contains(childPeer))
                    {
                        resultantPeers.Add(childPeer);
                    }
                }
                return resultantPeers;
            }
            catch (System.NullReferenceException)
            {
                // Any NullReferenceException during the walk yields an empty child list instead of
                // failing the automation client.
                return new List<AutomationPeer>();
            }
        }

        /// <summary>
        /// Gets all child controls from an owner UIElement.
        /// </summary>
        /// <param name="element">The owner element.</param>
        /// <returns>A list of AutomationPeers (all child controls).</returns>
        private List<AutomationPeer> GetChildPeers(UIElement element)
        {
            List<AutomationPeer> results = new List<AutomationPeer>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                UIElement child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child != null)
                {
                    // Only the nearest elements that have a peer are added; each of those peers
                    // exposes its own subtree.
                    AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(child);

                    if (peer != null)
                    {
                        results.Add(peer);
                    }
                    else
                    {
                        // An element with no peer, such as a plain panel, is skipped, and its
                        // children are lifted up to this level.
                        results.AddRange(GetChildPeers(child));
                    }
                }
            }

            return results;
        }
    }
}
