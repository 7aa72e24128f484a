/*
 * Starts WPF animations on an element or a brush, each after a delay. Opacity pulses forever after
 * three seconds, visibility switches to Visible at three seconds through a one-off storyboard, and
 * a brush colour fades to a target over one second after five seconds.
 */
namespace RenveDex.Helpers
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public static class AnimationHelper
    {
        public static void GenerateOpacityAnimation(UIElement element)
        {
            var opacityAnimation = new DoubleAnimation();
            opacityAnimation.From = 1.0;
            opacityAnimation.To = 0.5;
            opacityAnimation.BeginTime = TimeSpan.FromSeconds(3);
            opacityAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
            // With AutoReverse, each cycle runs 1.0 to 0.5 in one second and back in another, so
            // the element dims and brightens every two seconds.
            opacityAnimation.RepeatBehavior = RepeatBehavior.Forever;
            opacityAnimation.AutoReverse = true;
            // BeginAnimation replaces any animation already running on Opacity for this element.
            element.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);
        }

        public static void GenerateVisibilityAnimation(UIElement element)
        {
            var storyboard = new Storyboard();
            var animation = new ObjectAnimationUsingKeyFrames();
            // The single discrete key frame sets Visible at three seconds; until then the element
            // keeps its current visibility.
            animation.KeyFrames.Add(new DiscreteObjectKeyFrame { Value = Visibility.Visible, KeyTime = new TimeSpan(0, 0, 3) });
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.VisibilityProperty));
            storyboard.Begin();
        }

        public static void GenerateBackgroundAnimation(SolidColorBrush solidColorBrush, Color toColor)
        {
            var colorAnimation = new ColorAnimation();
            // With no From set, the fade starts from the brush's current colour.
            colorAnimation.To = toColor;
            colorAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
            colorAnimation.BeginTime = TimeSpan.FromSeconds(5);
            solidColorBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
        }
    }
}
