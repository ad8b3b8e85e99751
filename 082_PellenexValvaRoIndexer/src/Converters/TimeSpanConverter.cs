/*
 * Formats a TimeSpan for one-way WPF binding as a count of its largest whole unit (days, hours,
 * minutes or seconds) with an English unit name.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Pellenex.ValvaRo.Indexer.Converters
{

    public class TimeSpanConverter : IValueConverter
    {
        /// <summary>
        /// Each unit count is truncated toward zero, so 1 day 23 hours gives "1 day" and 90 minutes
        /// gives "1 hour".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = string.Empty;

            if (value != null)
            {
                // A non-null value that isn't a TimeSpan makes this cast throw
                // InvalidCastException.
                var timeSpan = (TimeSpan)value;

                // Zero and negative spans keep the empty-string result.
                if (timeSpan.Ticks > 0)
                {
                    int totalDays = (int)timeSpan.TotalDays;
                    int totalHours = (int)timeSpan.TotalHours;
                    int totalMinutes = (int)timeSpan.TotalMinutes;
                    int totalseconds = (int)timeSpan.TotalSeconds;

                    // N0 adds culture group separators, e.g. "1,500 days".
                    string format = "{0:N0} {1}";

                    if (totalDays >= 1)
                    {
                        result = string.Format(culture, format, totalDays, totalDays == 1 ? "day" : "days");
                    }
                    else if (totalHours >= 1)
                    {
                        result = string.Format(culture, format, totalHours, totalHours == 1 ? "hour" : "hours");
                    }
                    else if (totalMinutes >= 1)
                    {
                        result = string.Format(culture, format, totalMinutes, totalMinutes == 1 ? "minute" : "minutes");
                    }
                    else if (totalseconds >= 1)
                    {
                        result = string.Format(culture, format, totalseconds, totalseconds == 1 ? "second" : "seconds");
                    }
                    else
                    {
                        // Spans under one second show two decimals, e.g. 250 ms gives "0.25
                        // seconds", with the culture's decimal separator.
                        result = string.Format(culture, "{0:N2} {1}", timeSpan.TotalSeconds, "seconds");
                    }
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting text back to a TimeSpan is not supported.
            throw new NotImplementedException();
        }
    }
}
