/*
 * Keeps an ItemsControl scrolled to its newest items at the bottom and asks for earlier items when
 * the user scrolls to the top. Once the control loads, the first ScrollViewer in its visual tree
 * and the Items collection are watched, and the view jumps to the bottom. An upward scroll that
 * reaches offset zero runs NextCommand and raises a loading flag; while the flag is up, growth in
 * content height shifts the offset by the same amount so the items on screen stay in place.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using RenveDex.Helpers;

namespace RenveDex.Behaviors {
    public class ScrollViewerBehavior : Behavior<ItemsControl> {
        public static DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(ScrollViewerBehavior));
        /// <summary>
        /// Raised when NextCommand runs; cleared after the added height is compensated, or when
        /// items are appended at the end.
        /// </summary>
        bool _isLoadingNext;

        ScrollViewer _listScrollViewer;
        public ICommand NextCommand { get { return GetValue(NextCommandProperty) as ICommand; } set { SetValue(NextCommandProperty, value); } }

        void ResetCollection(INotifyCollectionChanged newCollection, INotifyCollectionChanged oldCollection = null) {
            if (oldCollection != null)
                oldCollection.CollectionChanged -= CollectionChanged;

            if (newCollection != null)
                newCollection.CollectionChanged += CollectionChanged;

            if (_listScrollViewer != null)
                _listScrollViewer.ScrollToBottom();
        }

        void ExecuteNextCommand(ICommand nextCommand) {
            if (nextCommand == null)
                return;

            nextCommand.Execute(null);
        }
        bool TryGetListScrollViewer(ItemsControl list, out ScrollViewer scrollViewer) {
            scrollViewer = GetScrollViewer(list);
            return scrollViewer != null;
        }

        /// <summary>
        /// Depth-first search for the first ScrollViewer; it does not descend into an
        /// ItemsPresenter, so scroll viewers inside item containers are never picked.
        /// </summary>
        ScrollViewer GetScrollViewer(DependencyObject parent) {
            var check = parent as ItemsPresenter;

            if (parent == null || check != null)
                return null;

            ScrollViewer scrollViewer = null;
            DependencyObject element = parent;
            var childCount = VisualTreeHelper.GetChildrenCount(element);
            for (int counter = 0; counter < childCount; counter++) {
                element = VisualTreeHelper.GetChild(parent, counter);
                scrollViewer = element as ScrollViewer ?? GetScrollViewer(element);
                if (scrollViewer != null)
                    break;
            }
            return scrollViewer;
        }

        protected override void OnAttached() {
            base.OnAttached();
			this.AssociatedObject.Loaded += ScrollViewerLoaded;
        }

        protected override void OnDetaching() {
            if (_listScrollViewer != null) {
                _listScrollViewer.ScrollChanged -= ScrollViewerScrollChanged;
                ResetCollection(null, AssociatedObject.Items);
            }

            AssociatedObject.Loaded -= ScrollViewerLoaded;
            base.OnDetaching();
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (_listScrollViewer == null) {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Reset) {
                // Example: 2 items added at index 8 of a list that is now 10 long are appended at
                // the end, so they count as new content and clear the flag.
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewStartingIndex + e.NewItems.Count == AssociatedObject.Items.Count)
                    _isLoadingNext = false;
                _listScrollViewer.ScrollToBottom();
            }
        }

        void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e) {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null) {
                return;
            }

            // Only an upward move that lands at zero counts, so the first layout at offset zero
            // with no change loads nothing.
            bool endOfScroll = e.VerticalOffset == 0 && e.VerticalChange < 0;
            bool appendedNext = e.ExtentHeightChange != 0 && _isLoadingNext;
            if (endOfScroll) {
				_isLoadingNext = true;
                ExecuteNextCommand(NextCommand);
            }
            if (appendedNext) {
				// Example: 300 pixels of earlier items added above raise the extent by 300; moving
				// the offset to 300 keeps the previous top item in view.
				scrollViewer.ScrollToVerticalOffset(e.ExtentHeightChange);
                _isLoadingNext = false;
            }
        }
		
        void ScrollViewerLoaded(object sender, EventArgs e) {
            // Loaded can fire again when the control re-enters the tree, so the old scroll viewer
            // and collection are unhooked before the search runs again.
            if (_listScrollViewer != null) {
                _listScrollViewer.ScrollChanged -= ScrollViewerScrollChanged;
                ResetCollection(null, AssociatedObject.Items);
            }
            if (TryGetListScrollViewer(AssociatedObject, out _listScrollViewer)) {
                _listScrollViewer.ScrollChanged += ScrollViewerScrollChanged;
                ResetCollection(AssociatedObject.Items);
            }
        }
    }
}
