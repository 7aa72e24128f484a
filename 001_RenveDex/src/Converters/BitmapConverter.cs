/*
 * Builds a frozen BitmapImage from a byte array through a memory stream, or from a path string
 * through a URI, and passes any other value through only if it is already a BitmapSource.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace RenveDex.Converters
{
    /// <summary>
    /// Image bytes, or a file path or URI, to a frozen bitmap for an Image source.
    /// </summary>
    public class BitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            var path = value as string;
            // An empty byte array with no path counts as nothing, so it returns null unless the
            // value is itself a BitmapSource.
            if ((bytes == null || bytes.Length == 0) && string.IsNullOrEmpty(path))
            {
                return value as BitmapSource;
            }
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole image during EndInit, so neither the stream nor the file is
            // needed afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            if (bytes != null)
            {
                image.StreamSource = new MemoryStream(bytes);
            }
            else
            {
                // A relative string is accepted as well as an absolute path or URI.
                image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            }
            image.EndInit();
            // Freezing makes the bitmap read-only, so bindings on other threads can use it.
            image.Freeze();
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
