/*
 * Picks the icon for a filing location from two bound values: values[0] as an integer rank and
 * values[1] as a FilingLocationType. Sender-chosen and content-suggested locations get fixed
 * icons, suggested locations get a rating icon chosen by rank, and other location types produce no
 * image. Conversion runs one way only; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Pellenex.ValvaRo.FilingUI.Model;

namespace Pellenex.ValvaRo.FilingUI.Converters
{
    /// <summary>
    /// Converts a Location type to an image
    /// </summary>
    public class RanktoImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert method to convert from value to image
        /// </summary>
        /// <param name="values">Value array from multi-value converter</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns image</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage image = null;
            // Both casts unbox, so values[0] must be a boxed int and values[1] a boxed
            // FilingLocationType; anything else, such as an unset binding value, throws here.
            int rank = (int)values[0];
            FilingLocationType locationType = (FilingLocationType)values[1];

            if (locationType == FilingLocationType.SenderChosen)
            {
                image = new BitmapImage(new Uri(@"..\Icons\32x32\SenderChosen.png", UriKind.Relative));
            }
            else if (locationType == FilingLocationType.Suggested)
            {
                // Ranks map in pairs to falling ratings: rank 1 or 2 shows Rating5 and rank 7 or 8
                // shows Rating2, so for example rank 4 lands on Rating4.
                switch (rank)
                {
                    case 1:
                    case 2:
                        image = new BitmapImage(new Uri(@"..\Icons\32x32\Rating5.png", UriKind.Relative));
                        break;
                    case 3:
                    case 4:
                        image = new BitmapImage(new Uri(@"..\Icons\32x32\Rating4.png", UriKind.Relative));
                        break;
                    case 5:
                    case 6:
                        image = new BitmapImage(new Uri(@"..\Icons\32x32\Rating3.png", UriKind.Relative));
                        break;
                    case 7:
                    case 8:
                        image = new BitmapImage(new Uri(@"..\Icons\32x32\Rating2.png", UriKind.Relative));
                        break;
                    // Any rank outside 1 to 8, including 0, negatives and 9 or more, falls here
                    // and shows Rating1.
                    default:
                        image = new BitmapImage(new Uri(@"..\Icons\32x32\Rating1.png", UriKind.Relative));
                        break;
                }
            }
            else if (locationType == FilingLocationType.SuggestedBasedonContent)
            {
                image = new BitmapImage(new Uri(@"..\Icons\32x32\Suggested.png", UriKind.Relative));
            }

            // Null when the location type matched none of the three branches, which leaves the
            // bound image empty.
            return image;
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value">Value from view model</param>
        /// <param name="targetTypes">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns visibility</returns>
        /// <exception cref="NotImplementedException">NotImplementedException</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
