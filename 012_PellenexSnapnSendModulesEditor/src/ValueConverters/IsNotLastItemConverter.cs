/*
 * Reports whether an item is anywhere but last in an ItemsControl, taking the item at index 0 and
 * the control at index 1.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    internal class IsNotLastItemConverter : IMultiValueConverter
    {
        #region Public Methods

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Check the value against the provided list.
            var list = value[1] as ItemsControl;
            // Like the last-item converter, this returns false when no ItemsControl is given, so
            // the two converters are not exact opposites.
            if (list == null)
                return false;
            // An item that is not found has index -1, which counts as not last unless the list is
            // empty.
            return list.Items.IndexOf(value[0]) != list.Items.Count - 1;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
