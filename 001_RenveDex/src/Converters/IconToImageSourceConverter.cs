/*
 * Converts a System.Drawing Icon into a frozen WPF BitmapSource built from the icon's native
 * handle, for use in bindings. Conversion runs one way only.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace RenveDex.Converters
{
    /// <summary>
    /// System.Drawing icon to a WPF image source.
    /// </summary>
    public class IconToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = value as Icon;
            // A null or non-Icon value returns null, so the bound image shows nothing.
            if (icon == null)
            {
                return null;
            }
            var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // Freezing makes the bitmap immutable, so other threads can use it.
            source.Freeze();
            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
