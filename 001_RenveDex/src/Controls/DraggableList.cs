using RenveDex.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RenveDex.Controls
{
    /// <summary>
    /// Represents a selectable items list that allows drag and drop to reorder list items.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(ListBoxItem))]
    public class DraggableList : Selector
    {
        /// <summary>
        /// The command which will be called when an item is dragged in this list.
        /// </summary>
        public static readonly DependencyProperty ItemDraggedCommandProperty = DependencyProperty.Register(
            "ItemDraggedCommand",
            typeof(ICommand),
            typeof(DraggableList));

        /// <summary>
        /// Whether or not the list is in drag mode. This is used to visually indicate that
        /// the position of an item in the list should be changed.
        /// </summary>
        private bool _isInDragMode = false;

        /// <summary>
        /// The point, relative to this list, where the last mouse press occurred.
        /// </summary>
        private Point _dragStartPoint;

        /// <summary>
        /// Gets a value indicating whether or not the list is in drag mode.
        /// </summary>
        public bool IsInDragMode
        {
            // True from the first DragEnter that allows only Move until a drop, a mouse press, or
            // a DragLeave that ends outside the list's layout slot.
            get { return _isInDragMode; }
        }

        /// <summary>
        /// Gets or sets the command to execute when an item is dragged in this list.
        /// </summary>
        public ICommand ItemDraggedCommand
        {
            get { return GetValue(ItemDraggedCommandProperty) as ICommand; }
            set { SetValue(ItemDraggedCommandProperty, value); }
        }

        /// <summary>
        /// Creates a custom AutomationPeer for this control.
        /// </summary>
        /// <returns>A new instance of DraggableListAutomationPeer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DraggableListAutomationPeer(this);
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item"> The item to check.</param>
        /// <returns>True if the item is (or is eligible to be) its own container; otherwise false.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a ListBoxItem is used as its own container, so no second
            // wrapper is generated for it.
            return item is ListBoxItem;
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns>The element that is used to display the given item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        // <summary>
        /// Raises the MouseLeftButtonUp routed event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // The click may land on any element inside an item's template, so the visual tree is
            // walked upward to find the owning container.
            var item = GetListBoxItem(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                int indexOfSelectedItem = ItemContainerGenerator.IndexFromContainer(item);
                // IndexFromContainer returns -1 for a container it did not generate, which clears
                // the selection.
                SelectedIndex = indexOfSelectedItem;
            }
        }

        /// <summary>
        /// Raises the PreviewMouseDown routed event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Any new press clears a drag state left over from an earlier drag, so OnMouseMove can
            // start a fresh one.
            _isInDragMode = false;
            _dragStartPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Raises the MouseMove attached event reports motion of the mouse.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Once a drag has entered this list, further moves must not start a nested DoDragDrop,
            // because the call blocks until the drop completes.
            if (e.LeftButton != MouseButtonState.Pressed || _isInDragMode)
            {
                return;
            }

            Vector moved = e.GetPosition(this) - _dragStartPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            try
            {
                var item = GetListBoxItem(e.OriginalSource as DependencyObject);
                if (item != null)
                {
                    int indexOfSelectedItem = ItemContainerGenerator.IndexFromContainer(item);

                    // Track the layout slot of this list so we know
                    // at drop whether the item was dropped within the list or elsewhere.
                    Rect layoutSlot = LayoutInformation.GetLayoutSlot(this);

                    // Tuple<int, Rect> is <index of the selected item, where is was dragged from>
                    var data = new DataObject(new Tuple<int, Rect>(indexOfSelectedItem, layoutSlot));
                    // DoDragDrop blocks until the drop ends, so OnDragEnter, OnDragLeave and
                    // OnDrop all run before this call returns.
                    DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(string.Format("Failed to initiate item drag: {0} - {1}", ex.Message, ex.StackTrace));
            }
        }

        // <summary>
        // Raises the DragEnter attached routed event reports that pending drag data has entered this control.
        // </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            // Only drags that allow exactly Move are treated as reorders; data from other sources
            // with other effects is ignored.
            if (e.AllowedEffects != DragDropEffects.Move)
            {
                return;
            }

            _isInDragMode = true;
        }

        /// <summary>
        /// Raises the DragLeave attached event indicates that pending drag data has left this control.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            if (!_isInDragMode)
            {
                return;
            }

            // This drag event has left the control, but we don't know if
            // it because it has been dropped (so we don't have to do anything)
            // or if it has left the bounds of the list
            if (!IsDragWithinSourceBoundaries(e))
            {
                // The pointer is outside the slot captured when the drag started, so the drag is
                // treated as having left the list.
                _isInDragMode = false;
            }
        }

        /// <summary>
        /// Raises the Drop attached event occurs when the drag-and-drop operation is completed.
        /// </summary>
        /// <param name="e">Event data for the event</param>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // This must match the check in OnDragEnter so that only drags started by OnMouseMove
            // are handled here.
            if (e.AllowedEffects != DragDropEffects.Move)
            {
                return;
            }

            try
            {
                // Drag mode is cleared before any work that can throw, so a failed drop does not
                // leave the list stuck in drag mode.
                _isInDragMode = false;
                var destinationItem = GetListBoxItem(e.OriginalSource as DependencyObject);
                var data = e.Data as DataObject;
                var sourceItem = data.GetData(typeof(Tuple<int, Rect>)) as Tuple<int, Rect>;

                // A drop on empty space inside the list, or a drop outside the captured slot,
                // leaves the order unchanged.
                if (destinationItem != null && IsDragWithinSourceBoundaries(e))
                {
                    // drag-move the item in this list
                    int removeIdx = sourceItem.Item1;
                    // The target index is read before the move, so the dragged item takes the
                    // target's old position. For example, with items A, B, C, dragging A onto C
                    // gives B, C, A, and the command receives 2.
                    int targetIdx = ItemContainerGenerator.IndexFromContainer(destinationItem);

                    if (TryMoveItem(removeIdx, targetIdx))
                    {
                        // call the 'ItemDraggedCommand' with the new target index
                        ICommand command = ItemDraggedCommand;
                        if (command != null && command.CanExecute(targetIdx))
                        {
                            command.Execute(targetIdx);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(string.Format("Failed to drop the dragged item: {0} - {1}", ex.Message, ex.StackTrace));
            }
        }

        // <summary>
        /// Raises the KeyUp routed event when a key is Released.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            //Get the current keyboard focus.
            if (e.Key == Key.Return)
            {
                DependencyObject d = e.OriginalSource as DependencyObject;

                if (d != null)
                {
                    //Identify the logical parent the element (that has focus) in the visual tree is connected to.
                    DependencyObject o = FocusManager.GetFocusScope(d);

                    if (o != null)
                    {
                        // Enter acts on the item that holds logical focus in the scope, which is
                        // not necessarily the element that raised the event.
                        ListBoxItem item = FocusManager.GetFocusedElement(o) as ListBoxItem;

                        if (item != null)
                        {
                            int indexOfSelectedItem = ItemContainerGenerator.IndexFromContainer(item);
                            SelectedIndex = indexOfSelectedItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the ListBoxItem child of a DependencyObject, or null if not found.
        /// </summary>
        /// <param name="childItem">The child to search in the tree.</param>
        /// <returns>A ListBoxItem, or null if it is not found.</returns>
        private ListBoxItem GetListBoxItem(DependencyObject childItem)
        {
            ListBoxItem parentItem = null;

            // The walk stops at a ListBox or at the tree root. A ListBox is the usual host of
            // ListBoxItems, so hitting one means the pointer was outside any item.
            if (childItem == null || childItem is ListBox)
            {
                return parentItem;
            }

            var foundParent = VisualTreeHelper.GetParent(childItem);
            parentItem = foundParent as ListBoxItem;
            if (parentItem == null)
            {
                parentItem = GetListBoxItem(foundParent);
            }

            return parentItem;
        }

        /// <summary>
        /// Move the provided item from one index to another.
        /// </summary>
        /// <param name="fromIdx">The index to move the item from.</param>
        /// <param name="toIdx">The index where the item should be moved to.</param>
        /// <returns>True if the move succeeds; otherwise false.</returns>
        private bool TryMoveItem(int fromIdx, int toIdx)
        {
            bool success = false;

            // The upper bounds allow an index equal to Count; GetItemAt or Insert then throws, and
            // the caller's catch block logs it.
            if ((fromIdx == toIdx) || (fromIdx < 0) || (toIdx < 0) ||
                (!HasItems) || (Items.Count < fromIdx) || (Items.Count < toIdx))
            {
                return success;
            }

            var item = Items.GetItemAt(fromIdx);

            if (item != null)
            {
                // If an item source (ItemsSource) is present, move it there,
                // otherwise, move it in the items (Items) collection.
                if (ItemsSource != null)
                {
                    // The source is reordered in place, so ItemsSource must implement IList and
                    // accept RemoveAt and Insert. The view refreshes only if the source raises
                    // change notifications.
                    IList list = ItemsSource as IList;
                    list.RemoveAt(fromIdx);
                    list.Insert(toIdx, item);
                    success = true;
                }
                else
                {
                    // The selection is recorded before the removal, because removing the selected
                    // item clears the selection.
                    bool isItemSelected = fromIdx == SelectedIndex;

                    Items.RemoveAt(fromIdx);
                    Items.Insert(toIdx, item);
                    success = true;

                    if (isItemSelected)
                    {
                        SelectedIndex = toIdx;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Is the drag still within the boundaries?
        /// </summary>
        /// <param name="e"> The event data.</param>
        /// <returns>True if the drag is still within boundaries; otherwise false.</returns>
        private bool IsDragWithinSourceBoundaries(DragEventArgs e)
        {
            var data = e.Data as DataObject;
            var dataValue = data.GetData(typeof(Tuple<int, Rect>)) as Tuple<int, Rect>;

            if (dataValue == null)
            {
                return false;
            }

            Rect originalLayoutRect = dataValue.Item2;
            // The rect comes from GetLayoutSlot, which is in the parent's coordinates, so the
            // pointer must be measured against the same parent for Contains to be meaningful.
            Point dropLocation = e.GetPosition(VisualTreeHelper.GetParent(this) as IInputElement);

            if (originalLayoutRect.Contains(dropLocation))
            {
                return true;
            }

            return false;
        }
    }
}
