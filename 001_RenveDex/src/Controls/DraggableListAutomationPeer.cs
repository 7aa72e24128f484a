using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenveDex.Controls
{
    /// <summary>
    /// Provides an AutomationPeer for the ListBox class.
    /// </summary>
    public class DraggableListAutomationPeer : SelectorAutomationPeer
    {
        /// <summary>
        /// Reporting the standard ListBox class name lets automation tools treat this control as an
        /// ordinary list box.
        /// </summary>
        private const string _className = "ListBox";

        /// <summary>
        /// Initializes a new instance of the ListBoxAutomationPeer class.
        /// </summary>
        /// <param name="owner">Initializes a new instance of the ListBoxAutomationPeer class.</param>
        public DraggableListAutomationPeer(Selector owner) : base(owner)
        {
        }

        /// <summary>
        /// Constructs the automation peer for a container.
        /// </summary>
        /// <param name="item">the child item.</param>
        /// <returns>the automation peer for a container</returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Each item is exposed with the stock list-item peer, so selection and scrolling
            // patterns behave as they do for a ListBox.
            return new ListBoxItemAutomationPeer(item, this);
        }

        /// <summary>
        /// Gets the control type for this automation peer.
        /// </summary>
        /// <returns>The control class name.</returns>
        protected override string GetClassNameCore()
        {
            return _className;
        }
    }
}
