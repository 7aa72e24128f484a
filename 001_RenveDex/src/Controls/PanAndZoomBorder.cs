/*
 * Zooms and pans the child of a border through one scale and one translate transform, which are
 * installed whenever a child is set. The wheel and the public zoom methods both go through ZoomAt,
 * which clamps the scale between 1 and 5 and keeps a chosen point fixed. A left-button drag with
 * mouse capture moves the translate, but only while zoomed in. A static field points to the border
 * that was constructed or loaded last.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenveDex.Controls
{
    /// <summary>
    /// Border that zooms and pans its child (the shared screen). The one loaded last is reachable
    /// through zoomborder for the meeting's zoom commands. While IsRemoting the mouse drives the
    /// remote control, so dragging and the wheel neither pan nor zoom.
    /// </summary>
    public class PanAndZoomBorder : Border
    {
        private const double ScaleStep = 0.25;
        private const double MinScale = 1.0;
        private const double MaxScale = 5.0;

        /// <summary>
        /// Unloaded clears this only if it still points to the border being unloaded, so unloading
        /// an older border does not drop a newer one.
        /// </summary>
        public static PanAndZoomBorder zoomborder;

        /// <summary>
        /// Both transforms are shared by whatever child is set, with scale applied first and
        /// translate second, so translate is in border pixels after scaling.
        /// </summary>
        private readonly ScaleTransform scale = new ScaleTransform();
        private readonly TranslateTransform translate = new TranslateTransform();
        private Point dragStart;
        private Point dragOrigin;

        public PanAndZoomBorder()
        {
            zoomborder = this;
            ClipToBounds = true;
            Loaded += (s, e) => zoomborder = this;
            Unloaded += (s, e) =>
            {
                if (zoomborder == this)
                {
                    zoomborder = null;
                }
            };
            MouseWheel += OnMouseWheel;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            // Releasing the capture ends the drag, because OnMouseMove pans only while the mouse
            // is captured.
            MouseLeftButtonUp += (s, e) => ReleaseMouseCapture();
            MouseMove += OnMouseMove;
        }

        public bool IsRemoting { get; set; }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (value != null)
                {
                    var group = new TransformGroup();
                    group.Children.Add(scale);
                    group.Children.Add(translate);
                    value.RenderTransform = group;
                    // The top-left origin is what the ZoomAt arithmetic assumes; with any other
                    // origin the fixed point would drift.
                    value.RenderTransformOrigin = new Point(0, 0);
                }
                base.Child = value;
            }
        }

        public void IncreaseScale()
        {
            // Zooms around the centre of the border, by one step of 0.25.
            ZoomAt(new Point(ActualWidth / 2, ActualHeight / 2), scale.ScaleX + ScaleStep);
        }

        public void DecreaseScale()
        {
            ZoomAt(new Point(ActualWidth / 2, ActualHeight / 2), scale.ScaleX - ScaleStep);
        }

        public void Reset()
        {
            scale.ScaleX = scale.ScaleY = MinScale;
            translate.X = translate.Y = 0;
        }

        /// <summary>
        /// Changes the scale while the given point of the border stays over the same part of the
        /// child; back at the smallest scale the child is centred again.
        /// </summary>
        private void ZoomAt(Point point, double newScale)
        {
            // Clamped to the range 1 to 5; for example, a wheel-up at scale 5 stays at 5.
            newScale = Math.Max(MinScale, Math.Min(MaxScale, newScale));
            // Reaching the minimum always clears the translate, so no pan offset is left behind at
            // scale 1.
            if (newScale <= MinScale)
            {
                Reset();
                return;
            }
            double factor = newScale / scale.ScaleX;
            // Keeps the content under the point fixed. For example, zooming from 1 to 1.25 at x =
            // 100 with translate 0 gives factor 1.25 and translate.X = 100 - 100 * 1.25 = -25, so
            // the child pixel at 100 stays under 100.
            translate.X = point.X - (point.X - translate.X) * factor;
            translate.Y = point.Y - (point.Y - translate.Y) * factor;
            scale.ScaleX = scale.ScaleY = newScale;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Child == null || IsRemoting)
            {
                return;
            }
            ZoomAt(e.GetPosition(this), scale.ScaleX + (e.Delta > 0 ? ScaleStep : -ScaleStep));
            e.Handled = true;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag only starts when zoomed in; at scale 1 there is nothing to pan.
            if (Child == null || IsRemoting || scale.ScaleX <= MinScale)
            {
                return;
            }
            dragStart = e.GetPosition(this);
            dragOrigin = new Point(translate.X, translate.Y);
            // Capture keeps MouseMove events coming even outside the border, and marks the drag as
            // active.
            CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsMouseCaptured)
            {
                return;
            }
            // The offset is measured from the press point and added to the translate saved at that
            // moment, so the child follows the pointer without accumulating drift.
            Vector moved = e.GetPosition(this) - dragStart;
            translate.X = dragOrigin.X + moved.X;
            translate.Y = dragOrigin.Y + moved.Y;
        }
    }
}
