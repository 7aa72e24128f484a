/*
 * Opens a context menu held in the FocusableContextMenu attached property when the owning element
 * gets a left mouse-button release, and drives it by keyboard: Right opens it and Left closes it.
 * Setting the property unhooks the element's PreviewKeyDown and MouseLeftButtonUp and the old
 * menu's PreviewKeyDown, then hooks the new pair. Opening uses the element's ContextMenuService
 * placement, with the element as the placement target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenveDex.Behaviors {
    public static class ContextMenuFocusBehavior {
        public static readonly DependencyProperty FocusableContextMenuProperty =
            DependencyProperty.RegisterAttached("FocusableContextMenu", typeof(ContextMenu), typeof(ContextMenuFocusBehavior), new FrameworkPropertyMetadata(ContextMenuChanged));

        static void RegisterToFocusEvents(FrameworkElement element, ContextMenu ctxMenu) {
            if (element != null) {
                element.PreviewKeyDown += ElementPreviewKeyDown;
                element.MouseLeftButtonUp += ElementMouseUp;
            }

            if (ctxMenu != null) {
                ctxMenu.PreviewKeyDown += ElementPreviewKeyDown;
            }
        }

        static void UnRegisterFromFocusEvents(FrameworkElement element, ContextMenu ctxMenu) {
            if (element != null) {
                element.MouseLeftButtonUp -= ElementMouseUp;
                element.PreviewKeyDown -= ElementPreviewKeyDown;
            }

            if (ctxMenu != null) {
                ctxMenu.PreviewKeyDown -= ElementPreviewKeyDown;
            }
        }

        static void OpenContextMenu(FrameworkElement target) {
            if (target == null) {
                return;
            }

            var placementMode = ContextMenuService.GetPlacement(target);
            // The menu comes from the target's attached value, so a sender without one, such as
            // the menu itself on a Right press, opens nothing.
            var ctxMenu = GetFocusableContextMenu(target);
            if (ctxMenu != null && !ctxMenu.IsOpen) {
                // Copying ContextMenuService.Placement from the element lets that setting position
                // this menu too; a menu that is already open is not repositioned.
                ctxMenu.Placement = placementMode;
                ctxMenu.PlacementTarget = target;
                ctxMenu.IsOpen = true;
            }
        }

        static void CloseContextMenu(ContextMenu contextMenu) {
            if (contextMenu == null || !contextMenu.IsOpen) {
                return;
            }

            contextMenu.IsOpen = false;
        }

        #region dependency properties

        public static ContextMenu GetFocusableContextMenu(FrameworkElement element) {
            if (element == null) {
                return null;
            }

            return element.GetValue(FocusableContextMenuProperty) as ContextMenu;
        }

        public static void SetFocusableContextMenu(FrameworkElement element, ContextMenu contextMenu) {
            if (element == null) {
                return;
            }

            element.SetValue(FocusableContextMenuProperty, contextMenu);
        }

        static void ContextMenuChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            // Unhooking first keeps one subscription per element across repeated changes; after a
            // change to null the element stays hooked, but OpenContextMenu then finds no menu.
            UnRegisterFromFocusEvents(sender as FrameworkElement, e.OldValue as ContextMenu);
            RegisterToFocusEvents(sender as FrameworkElement, e.NewValue as ContextMenu);
        }
        #endregion

        #region event handling

        static void ElementMouseUp(object sender, RoutedEventArgs e) {
            OpenContextMenu(sender as FrameworkElement);
        }

        static void ElementPreviewKeyDown(object sender, KeyEventArgs e) {
            // Left closes only when the sender is the menu itself, since for the owning element
            // the cast to ContextMenu gives null.
            if (e.Key == Key.Left) {
                CloseContextMenu(sender as ContextMenu);
            }
            else if (e.Key == Key.Right) { 
               OpenContextMenu(sender as FrameworkElement); 
            }
        }
        #endregion
    }
}
