/*
 * Reports whether an item is the last entry of an ItemsControl, taking the item at index 0 and the
 * control at index 1.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    internal class IsLastItemConverter : IMultiValueConverter
    {
        #region Public Methods

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Check the value against the provided list.
            var list = value[1] as ItemsControl;
            // A second value that is not an ItemsControl yields false.
            if (list == null)
                return false;
            // IndexOf returns the first match, so a duplicate of the last item placed earlier is
            // judged by that earlier position.
            return list.Items.IndexOf(value[0]) == list.Items.Count - 1;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
