/*
 * Maps a LocationType value to the relative path of its 24-pixel icon for a WPF binding;
 * conversion is one-way, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValvaRo.SynergyLocationsBrowser.Converters
{
    public class LocationImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imagePath = string.Empty;

            // Unboxing assumes the bound value is a LocationType; any other type throws here.
            var locationType = (LocationType)value;
            if (locationType == LocationType.Folder)
            {
                imagePath = @"Folder 24";
            }
            else if (locationType == LocationType.Project)
            {
                imagePath = @"Project 24";
            }
            else if (locationType == LocationType.Organisation)
            {
                imagePath = @"Organisation 24";
            }

            // A value outside the three cases leaves imagePath empty, which gives "Icons/.png".
            return string.Format("Icons/{0}.png", imagePath);
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
