/*
 * Turns the attachment check boxes into a default attachment option string and back. Convert reads
 * seven bound values, using index 6 as the master switch and indices 0 to 2 as the flags passed to
 * FilingAttachmentOptions. ConvertBack passes the selected string to FilingAttachmentOptions to
 * get the values to push back.
 */
namespace Pellenex.ValvaRo.Preferences.Converters
{
    using System;
    using System.Globalization;
    using Model;
    using System.Windows.Data;

    public class AttachmentDefaultSelectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string defaultValue = string.Empty;
            try
            {
                bool isAttachmentChkChecked = (bool)values[6];

                if (isAttachmentChkChecked)
                {
                    bool isOriginal = (bool)values[0];
                    bool isCorrectedMsgFormat = (bool)values[1];
                    bool isExtractAsMsg = (bool)values[2];

                    defaultValue = FilingAttachmentOptions.DefaultFileAttachmentOption(isOriginal, isCorrectedMsgFormat, isExtractAsMsg);
                }
            }
            catch (Exception e)
            {
                // A missing or non-bool value makes a cast throw; the exception is swallowed and
                // the empty default is returned.
                e.ToString();
            }

            return defaultValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] filingOptions = null;
            if (value != null)
            {
                filingOptions = FilingAttachmentOptions.SettingValuesOnSelectionChange(value.ToString());
            }

            return filingOptions;
        }
    }
}
