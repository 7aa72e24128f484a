/*
 * Formats a DateTime as local time for display. Today's and yesterday's times get a resource word
 * in front, and older times get the short date in front. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RenveDex.Properties;

namespace RenveDex.Converters
{
    /// <summary>
    /// Message time in the system's date and time format, with "Today" and "Yesterday" for recent days.
    /// </summary>
    public class SystemDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-DateTime value yields an empty string, not null.
            if (!(value is DateTime))
            {
                return string.Empty;
            }
            culture = culture ?? CultureInfo.CurrentCulture;
            // A value of Kind Local is left unchanged, while Unspecified is treated as UTC and
            // shifted.
            var date = ((DateTime)value).ToLocalTime();
            var time = date.ToString("t", culture);
            if (date.Date == DateTime.Today)
            {
                return Resources.SystemDateConverter_Convert_Today + " " + time;
            }
            // Only the calendar day is compared, so 23:59 on the previous local day shows as
            // Yesterday even if only minutes have passed.
            if (date.Date == DateTime.Today.AddDays(-1))
            {
                return Resources.SystemDateConverter_Convert_Yesterday + " " + time;
            }
            return date.ToString("d", culture) + " " + time;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
