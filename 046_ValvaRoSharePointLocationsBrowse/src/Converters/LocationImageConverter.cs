/*
 * Maps a LocationType to a relative icon path for a one-way binding.
 */
namespace ValvaRo.SharePointLocationsBrowser.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class LocationImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = string.Empty;

            // The value must be a boxed LocationType, because any other type fails this unboxing
            // cast.
            LocationType type = (LocationType)value;
            switch (type)
            {
                case LocationType.Folder:
                    path = string.Format("Folder/SharePoint Folder 24");
                    break;
                case LocationType.DocumentLibrary:
                    path = string.Format("Others/SharePoint Library 24");
                    break;
                case LocationType.Site:
                    path = string.Format("Others/SharePoint Site 24");
                    break;
                // File, or any other value, leaves path empty, which gives Icons/.png.
                default:
                    break;
            }

            // Example: Site gives Icons/Others/SharePoint Site 24.png.
            return string.Format("Icons/{0}.png", path);
        }

        /// <summary>
        /// Converting back is not supported, and null is returned.
        /// </summary>
        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
