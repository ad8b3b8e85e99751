/*
 * Holds one shared diagnostics logger named "CacheFiler" and a static way to flush it; no instance
 * can be made.
 */
namespace Pellenex.ValvaRo.CacheFiler
{
    public class Logger
    {
        private Logger() { }

        public static readonly Pellenex.Diagnostics.Logger logger = new Pellenex.Diagnostics.Logger("CacheFiler");

        public static void Flush()
        {
            logger.Flush();
        }
    }
}
