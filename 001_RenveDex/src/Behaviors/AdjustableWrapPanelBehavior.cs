/*
 * Keeps a WrapPanel's wrapping direction and size limit in step with the element whose template
 * hosts it. On attach it takes the panel's templated parent and listens to its SizeChanged. Each
 * resize picks an orientation from the new width and height, caps the panel along one axis, and
 * publishes the size through AreaWidth and AreaHeight for bindings. Detaching removes that
 * handler.
 */
using RenveDex.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace RenveDex.Behaviors
{
    public class AdjustableWrapPanelBehavior : Behavior<WrapPanel>
    {

        public double AreaHeight
        {
            get { return (double)GetValue(AreaHeightProperty); }
            set { SetValue(AreaHeightProperty, value); }
        }
        public double AreaWidth
        {
            get { return (double)GetValue(AreaWidthProperty); }
            set { SetValue(AreaWidthProperty, value); }
        }
        /// <summary>
        /// Both area properties start at positive infinity and hold that value until the first
        /// SizeChanged writes the real container size.
        /// </summary>
        public static readonly DependencyProperty AreaHeightProperty =
           DependencyProperty.Register("AreaHeight", typeof(double), typeof(AdjustableWrapPanelBehavior),
           new PropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty AreaWidthProperty =
            DependencyProperty.Register("AreaWidth", typeof(double), typeof(AdjustableWrapPanelBehavior),
            new PropertyMetadata(double.PositiveInfinity));

        private FrameworkElement _container = null;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Only a panel built from a control template has a TemplatedParent; otherwise
            // _container stays null and the behavior never reacts to resizing.
            _container = AssociatedObject.TemplatedParent as FrameworkElement;
            if (_container != null)
            {
                _container.SizeChanged += Container_SizeChanged;
            }

        }


        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var width = e.NewSize.Width;
            var height = e.NewSize.Height;
            // Flip orientation if height is greater than width
            if (height > width)
            {
                // E.g. a container 300 wide and 500 high gives Horizontal, MaxHeight 500 and no
                // width limit.
                AssociatedObject.Orientation = Orientation.Horizontal;
                AssociatedObject.MaxHeight = height;
                AssociatedObject.MaxWidth = double.PositiveInfinity;
            }
            else
            {
                // A square container also lands here, because equal sides fail the strict
                // comparison: 500 by 500 gives Vertical, MaxWidth 500 and no height limit.
                AssociatedObject.Orientation = Orientation.Vertical;
                AssociatedObject.MaxWidth = width;
                AssociatedObject.MaxHeight = double.PositiveInfinity;
            }
            // Written after the orientation change, so bound consumers see the container's new
            // size; this handler is the only writer of the area properties.
            AreaWidth = width;
            AreaHeight = height;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (_container != null)
            {
                // The handler is removed from the same container captured in OnAttached, so the
                // container's event no longer references the behavior.
                _container.SizeChanged -= Container_SizeChanged;
            }
        }
    }
}
