/*
 * Turns a byte count into a short size text with binary (1024) steps up to TB, for bindings and
 * for direct calls through the static Convert.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RenveDex.Converters
{
    /// <summary>
    /// Byte count as a short size text, e.g. 1536 gives "1.5 KB".
    /// </summary>
    public class BytesToStringConverter : IValueConverter
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public static string Convert(long bytes)
        {
            double size = bytes;
            int unit = 0;
            // Divides until the size is under 1024 or the unit is TB; 1536 becomes 1.5 KB, and
            // very large counts stay in TB. A negative count never enters the loop, so -2048 shows
            // as "-2048 B".
            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // Plain bytes show no decimals, and larger units show at most one, in the current
            // culture's number format.
            return string.Format(CultureInfo.CurrentCulture, unit == 0 ? "{0:0} {1}" : "{0:0.#} {1}", size, Units[unit]);
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives an empty text; anything else goes through ToInt64 with invariant culture,
            // so numeric strings are accepted too.
            return value == null ? string.Empty : Convert(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
