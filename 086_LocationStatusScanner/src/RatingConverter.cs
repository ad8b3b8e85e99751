namespace LocationStatusScanner
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Turns the scanning rate name kept in the registry (set from the console's rate slider) into the
    /// factor of the pause between two chunks of checks.
    /// </summary>
    public class RatingConverter
    {
        /// <summary>
        /// Gets the rate name and converts it to its factor; an unknown name gives 0, as Fastest.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double returnValue = 0.0;
            switch ((string)value)
            {
                case "Faster":
                    returnValue = 0.0625;
                    break;
                case "Fast":
                    returnValue = 0.25;
                    break;
                case "Normal":
                    returnValue = 1;
                    break;
                case "Slow":
                    returnValue = 4;
                    break;
                case "Slower":
                    returnValue = 16;
                    break;
                case "Slowest":
                    returnValue = 64;
                    break;
            }

            return returnValue;
        }
    }
}
