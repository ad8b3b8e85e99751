using System;
using System.Globalization;
using System.Windows.Data;
using Pellenex.ValvaRo.FilingUI.Model;

namespace Pellenex.ValvaRo.FilingUI.Converters
{
    /// <summary>
    /// Converts a Location type to a message to show when hovered over
    /// </summary>
    public class LocationTypeToTooltipConverter : IValueConverter
    {
        /// <summary>
        /// Convert method to convert from value to tooltip message
        /// </summary>
        /// <param name="value">Value from view model</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns tooltip message</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string message = string.Empty;
            // The bound value must be a FilingDialogLocation; a null value throws on the cast.
            FilingDialogLocation source = (FilingDialogLocation)value;

            switch (source.LocationType)
            {
                case FilingLocationType.SenderChosen:
                    message = "Sender chosen location";
                    break;
                case FilingLocationType.Suggested:
                    message = "Suggested location by sender or recipient";
                    break;
                case FilingLocationType.SuggestedBasedonContent:
                    message = "Suggested location by message content";
                    break;
                // For the All type the tooltip is the location's own display path rather than a
                // fixed label.
                case FilingLocationType.All:
                    message = source.DisplayPath;
                    break;
                // Unlisted types get an empty tooltip.
                default:
                    break;
            }

            return message;
        }

        /// <summary>
        /// Convert back method
        /// </summary>
        /// <param name="value">Value from view model</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns visibility</returns>
        /// <exception cref="NotImplementedException">NotImplementedException</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
