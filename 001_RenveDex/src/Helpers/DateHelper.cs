/*
 * Formats a DateTime as ISO 8601 text with literal 000 milliseconds and a literal Z suffix.
 */
namespace RenveDex.Helpers
{
    using System;
    using System.Globalization;

    public class DateHelper
    {
        public static string ConvertDateTimeToISO8601(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.000Z", CultureInfo.InvariantCulture);
        }
    }
}
