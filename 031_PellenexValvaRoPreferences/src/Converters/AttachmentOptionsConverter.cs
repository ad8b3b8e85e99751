/*
 * One-way multi-converter that builds the list of attachment option strings for the current
 * check-box states. Index 6 must be true for any options to be produced; indices 0 to 5 are passed
 * in order to FilingAttachmentOptions.GenerateApplicationOptions.
 */
namespace Pellenex.ValvaRo.Preferences.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Model;
    using System.Windows.Data;

    public class AttachmentOptionsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> filingOptions = new List<string>();
            try
            {
                bool isAttachmentChkChecked = (bool)values[6];

                if (isAttachmentChkChecked)
                {
                    bool isOriginal = (bool)values[0];
                    bool isCorrectedMsgFormat = (bool)values[1];
                    bool isExtractAsMsg = (bool)values[2];
                    bool isExtractAsPdf = (bool)values[3];
                    bool isExtractAsHtml = (bool)values[4];
                    bool isReplaceHtml = (bool)values[5];

                    filingOptions = FilingAttachmentOptions.GenerateApplicationOptions(isOriginal, isCorrectedMsgFormat, isExtractAsMsg, isExtractAsPdf, isExtractAsHtml, isReplaceHtml);
                }
            }
            catch (Exception e)
            {
                // Fewer than seven values or a non-bool entry throws on the cast; the error is
                // swallowed and an empty list is returned, so the bound control gets no options.
                e.ToString();
            }

            return filingOptions;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("AttachmentOptionsConverter is a OneWay converter.");
        }
    }
}
