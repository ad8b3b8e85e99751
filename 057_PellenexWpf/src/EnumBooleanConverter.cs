/*
 * Converts between an enum value and a boolean for WPF bindings, where the converter parameter is
 * the name of the enum member that maps to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Pellenex.Wpf
{
  public class EnumBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      object obj = DependencyProperty.UnsetValue;
      string str = parameter as string;
      // A missing parameter or an undefined value gives UnsetValue, so the binding uses no value.
      if (str != null && Enum.IsDefined(value.GetType(), value))
        obj = (object)Enum.Parse(value.GetType(), str).Equals(value);
      return obj;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      object obj = DependencyProperty.UnsetValue;
      string s = parameter as string;
      if (s != null)
        obj = Enum.Parse(targetType, s);
      return obj;
    }
  }
}
