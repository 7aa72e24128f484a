using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace RenveDex.Controls
{
    /// <summary>
    /// Represents a custom-implemented combo box control that allows text/input filtering.
    /// </summary>
    public class FilterableCombo : ComboBox
    {
        /// <summary>
        /// The property to indicate if the current filtered data source is empty.
        /// </summary>
        public static readonly DependencyProperty IsFilteredViewEmptyProperty = DependencyProperty.Register(
            "IsFilteredViewEmpty",
            typeof(bool),
            typeof(FilterableCombo));

        /// <summary>
        /// A list that contains all property names that are split by '.' (Example: "Instance.Name" --> "Instance", "Name").
        /// </summary>
        private readonly List<string[]> _splitProperties = new List<string[]>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterableCombo"/> class.
        /// </summary>
        public FilterableCombo()
        {
            SearchPaths = new List<string>();
            // TextChanged is routed up from the editable combo's inner TextBox, so it is handled
            // here rather than on the template part.
            this.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(ComboTextChanged));
        }

        /// <summary>
        /// Gets or sets a list of strings that represent filterable (searchable) properties.
        /// </summary>
        public List<string> SearchPaths { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current filtered view has no results.
        /// </summary>
        public bool IsFilteredViewEmpty
        {
            get { return (bool)GetValue(IsFilteredViewEmptyProperty); }
            set { SetValue(IsFilteredViewEmptyProperty, value); }
        }

        /// <summary>
        /// Applies a filter/search to items that are in this selection using the entered text.
        /// </summary>
        private void ApplyFilter()
        {
            // If there is a selected value that matches the current text, leave the filter as it is.
            if (SelectedItem != null && string.Equals(GetItemText(SelectedItem), Text))
            {
                return;
            }

            // Gets the ICollectionView (.Net's version of an iterator) for the item source and apply the filter.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(ItemsSource);

            if (collectionView == null)
            {
                return;
            }

            // Because the filter hasn't been set yet, the source will be the entire list of items. We want to speed
            // this later up by grabbing the properties by which we phase filtering only once and splitting them.
            if (collectionView.Filter != null)
            {
                // The filter is already installed, so re-evaluating it against the current Text is
                // enough.
                collectionView.Refresh();
            }
            else
            {
                if (SearchPaths != null)
                {
                    foreach (string searchPath in SearchPaths)
                    {
                        // Paths are split only when the filter is first installed, so SearchPaths
                        // changes made afterwards are not picked up.
                        _splitProperties.Add(searchPath.Split('.'));
                    }
                }

                // The default view is shared by every control bound to the same source, so they
                // are all filtered as well.
                collectionView.Filter = ItemPassesFilter;
            }

            // Change whether or not we have filtered items and reset the selected index to -1 as to not select the
            // selected item by default.
            IsFilteredViewEmpty = collectionView.IsEmpty;
            // Clearing the selection stops the first filtered item from replacing what the user is
            // typing.
            this.SelectedIndex = -1;

            // Show the drop-down when the text changes because we want it to be visible when we're filtering results.
            IsDropDownOpen = true;
        }

        /// <summary>
        /// Gets the text shown for the given item, using the text or display member path if one is set.
        /// </summary>
        /// <param name="item">An item in the drop-down.</param>
        /// <returns>The shown text.</returns>
        private string GetItemText(object item)
        {
            string path = TextSearch.GetTextPath(this);
            if (string.IsNullOrEmpty(path))
            {
                path = DisplayMemberPath;
            }

            if (string.IsNullOrEmpty(path))
            {
                return item.ToString();
            }

            TextBlock probe = new TextBlock();
            BindingOperations.SetBinding(probe, TextBlock.TextProperty, new Binding(path) { Source = item });
            return probe.Text;
        }

        /// <summary>
        /// Determines if the passed in item passes the filter currently set.
        /// </summary>
        /// <param name="item">An item in the current view.</param>
        /// <returns>True if the item passes the filter; otherwise false.</returns>
        private bool ItemPassesFilter(object item)
        {
            // An empty or whitespace-only entry matches every item, so clearing the text restores
            // the full list.
            if (string.IsNullOrWhiteSpace(Text))
            {
                return true;  // show everything to begin with
            }

            // Grab the property as specified in SearchPaths. This allows us to search
            // on nested properties as well, using the pre-split property paths.
            object propertyValue = null;
            foreach (var path in _splitProperties)
            {
                propertyValue = GetPropertyValue(item, path, 0);
                if (ItemContains(propertyValue, Text))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if the item's raw value contains the provided text.
        /// </summary>
        /// <param name="itemValue">The item's raw value.</param>
        /// <param name="text">The filtered text.</param>
        /// <returns>True it the item (raw) value contains the provided text; otherwise false.</returns>
        private bool ItemContains(object itemValue, string text)
        {
            if (itemValue == null || text == null)
            {
                return false;
            }

            // The match is a case-insensitive substring test on ToString. For example, "ann"
            // matches "Joanna".
            return itemValue.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) > -1;
        }

        /// <summary>
        /// Gets the item property value using the pre-split property paths.
        /// </summary>
        /// <param name="item">The item in the drop-down.</param>
        /// <param name="splitProperties">Pre-split property paths split across '.'.</param>
        /// <param name="currentIdx">The current index in the string array.</param>
        /// <returns>The value.</returns>
        private object GetPropertyValue(object item, string[] splitProperties, int currentIdx)
        {
            if (item == null || splitProperties == null || currentIdx >= splitProperties.Length)
            {
                return null;
            }

            if (currentIdx == splitProperties.Length - 1)
            {
                // The last segment is resolved by reflection, so it must name a public property on
                // the runtime type. A missing name makes GetProperty return null, and the GetValue
                // call then throws.
                return item.GetType().GetProperty(splitProperties[currentIdx]).GetValue(item, null);
            }

            // Intermediate segments use TypeDescriptor, so they can also resolve custom type
            // descriptors; a segment that matches nothing yields null and the item does not match.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(item))
            {
                if (splitProperties[currentIdx].Equals(property.Name))
                {
                    return GetPropertyValue(property.GetValue(item), splitProperties, currentIdx + 1);
                }
            }

            return null;
        }

        /// <summary>
        /// Overridden to allow to drop down the items on everything, not just the arrow button.
        /// </summary>
        /// <param name="e">MouseButtonEventArgs arguments.</param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Opening the drop-down before the base handler runs means a click anywhere on the
            // control shows the list, not only a click on the arrow.
            if (!IsDropDownOpen)
            {
                IsDropDownOpen = true;
            }

            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Triggered when the text in the combo box has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">TextChangedEventArgs arguments.</param>
        private void ComboTextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter();
        }
    }
}
