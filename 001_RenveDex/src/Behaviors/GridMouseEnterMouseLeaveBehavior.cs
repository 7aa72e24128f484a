/*
 * Reports whether the pointer is over a Grid to its data context: entering sets
 * RosterViewModel.IsMouseInText to true and leaving sets it to false.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using RenveDex.ViewModels;

namespace RenveDex.Behaviors {
    public class GridMouseEnterMouseLeaveBehavior : Behavior<Grid> {
        #region ovverides

        protected override void OnAttached() {
            AssociatedObject.MouseEnter += AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
            base.OnAttached();
        }

        #endregion

        #region private methods

        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e) {
            // Re-read on every event, so a replaced DataContext is used; any other context type is
            // ignored.
            var viewModel = AssociatedObject.DataContext as RosterViewModel;
            if (viewModel != null) {
                viewModel.IsMouseInText = false;
            }
        }

        private void AssociatedObject_MouseEnter(object sender, MouseEventArgs e) {
            var viewModel = AssociatedObject.DataContext as RosterViewModel;
            if (viewModel != null) {
                viewModel.IsMouseInText = true;
            }
        }

        /// <summary>
        /// Removes the handlers added in OnAttached, so a detached grid no longer updates the view
        /// model.
        /// </summary>
        protected override void OnDetaching() {
            AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObject_MouseLeave;
            base.OnDetaching();
        }
        #endregion
    }
}
