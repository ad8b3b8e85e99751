/*
 * Crops an image for a multi-binding: values[0] is cast to BitmapImage and values[1] to the model
 * Rectangle, whose position and size become the crop region; any failure yields null instead of an
 * image.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Rectangle = Pellenex.SnapnSend.Infrastructure.Models.Rectangle;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    /// <summary>
    /// This converter is used to crop the image within the drawing panel or ommit the drawing panel altogether
    /// </summary>
    public class BitmapSourceToCroppedBitmapSourceConverter : IMultiValueConverter
    {
        #region Public Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CroppedBitmap returnValue = null;
            // Any exception is swallowed, whether from a wrong or missing binding value or from
            // building the crop, and the binding then receives null.
            try
            {
                var bitmap = (BitmapImage)values[0];
                var rectangle = (Rectangle)values[1];
                // The double coordinates are truncated toward zero, so X 10.7 becomes 10 and Width
                // 99.9 becomes 99.
                returnValue = new CroppedBitmap(bitmap, new System.Windows.Int32Rect((int)rectangle.Position.X,
                                                    (int)rectangle.Position.Y, (int)rectangle.Width, (int)rectangle.Height));
            }
            catch (Exception)
            {
            }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; a two-way binding that writes back reaches this throw.
            throw new NotImplementedException();
        }
        #endregion
    }
}
