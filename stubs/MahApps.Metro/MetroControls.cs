// Stand-in for the MahApps.Metro window library: only the members this project calls.
// MetroWindow is a plain WPF Window; ProgressRing is a plain control with IsActive. Nothing is styled.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty UseNoneWindowStyleProperty =
            DependencyProperty.Register(nameof(UseNoneWindowStyle), typeof(bool), typeof(MetroWindow),
                new PropertyMetadata(false, (d, e) => { if ((bool)e.NewValue) ((Window)d).WindowStyle = WindowStyle.None; }));

        public bool UseNoneWindowStyle
        {
            get { return (bool)GetValue(UseNoneWindowStyleProperty); }
            set { SetValue(UseNoneWindowStyleProperty, value); }
        }
    }

    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
