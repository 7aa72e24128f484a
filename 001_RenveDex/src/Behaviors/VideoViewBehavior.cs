/*
 * Pushes the attached UserControl's rendered size into its VideoClientViewModel. Subscribing to
 * SizeChanged on attach and unsubscribing on detach means every resize copies ActualHeight and
 * ActualWidth into the view model.
 */
using RenveDex.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;


namespace RenveDex.Behaviors {
   public class VideoViewBehavior : Behavior<UserControl> {
      protected override void OnAttached() {
         AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
         base.OnAttached();
      }

     

      private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e) {
         // A DataContext that is null or of another type is skipped. The int casts truncate, so an
         // ActualWidth of 640.7 is stored as 640.
         var vm = AssociatedObject.DataContext as VideoClientViewModel;
         if (vm != null) {
            vm.VideoViewHeight = (int) AssociatedObject.ActualHeight;
            vm.VideoViewWidth = (int) AssociatedObject.ActualWidth;
         }
      }

      protected override void OnDetaching() {
         AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
         base.OnDetaching();
      }

   }
}
