using System;
using System.Globalization;

namespace Pellenex.ValvaRo
{
    public static class PellenexConvert
    {
        /// <summary>
        /// Convert a string value to bool.
        /// Throw <see cref="ArgumentException"/> if the argument Value is NULL or Empty.
        /// Throw <see cref="ArgumentException"/> if the argument Value is a string other than "0" and "1".
        /// </summary>
        public static bool StringToBoolean(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                Preferences.Logger.PreferencesLogger.Instance.Log("Argument value is either Empty or Null in StringToBoolean(string value)", String.Empty, Diagnostics.ReportLevelType.Medium);
                throw new ArgumentException("Argument value is either Empty or Null", value);
            }

            // Only the exact text "0" or "1" gets past this check. Values like "true", " 1" or
            // "01" throw here, so the conversion below never sees text it cannot parse.
            if (!value.Equals("0") && !value.Equals("1"))
            {
                Preferences.Logger.PreferencesLogger.Instance.Log("Argument value should be either 0 or 1 in StringToBoolean(string value)", String.Empty, Diagnostics.ReportLevelType.Medium);
                throw new ArgumentException("Argument value should be either 0 or 1", value);
            }

            int intValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            // Zero becomes false and any nonzero value becomes true. After the checks above, only
            // 1 reaches this as nonzero.
            return Convert.ToBoolean(intValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts bool value to string.
        /// </summary>
        public static string BooleanToString(bool value)
        {
            // true becomes "1" and false becomes "0", which is the exact inverse of
            // StringToBoolean.
            string returnValue = Convert.ToInt32(value, CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);

            return returnValue;
        }
    }
}
