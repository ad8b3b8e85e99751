namespace Pellenex.ValvaRo.BatchFiling
{
    public sealed partial class Expansions
    {
        /// <summary>
        ///   Builds the file name from the specified <paramref name = "mailItem" />,
        ///   <paramref name = "subject" /> and <paramref name = "filingLocation" />.
        /// </summary>
        /// <param name = "mailItem">The mail item to build from.</param>
        /// <param name = "subject">The specified subject.</param>
        /// <param name = "filingLocation">The specified filing location.</param>
        /// <returns>The required file name.</returns>
        public static string BuildFileName(object mailItem, string subject, string filingLocation)
        {
            var extension = ".msg";

            var baseName = BuildBaseName(mailItem, subject, filingLocation);

            // For example, base name "Report" gives "Report.msg". A null base name yields just
            // ".msg".
            var completeFileName = baseName + extension;

            return completeFileName;
        }

        private Expansions()
        {
        }
    }
}
