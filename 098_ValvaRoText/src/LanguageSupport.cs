using System.Globalization;
using System.Threading;

namespace Pellenex.ValvaRo.Text
{
    /// <summary>
    /// Language of the text the programs show.
    /// </summary>
    public static class LanguageSupport
    {
        /// <summary>
        /// Shows the text in the user's own language: the UI culture follows the user's culture.
        /// </summary>
        public static void initialiseUICulture()
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
        }
    }
}
