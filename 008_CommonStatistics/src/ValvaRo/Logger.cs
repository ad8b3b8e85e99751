/*
 * Exposes the instance Logger as one-call static methods; each creates a Logger with the default
 * application name, which rereads the licensee and decides whether anything is recorded.
 */
namespace Common.Statistics.ValvaRo
{
    public static class Logger
    {
        public static void AddChargeableUsage()
        {
            var logger = new Statistics.Logger();
            logger.AddChargeableUsage();
        }

        public static void AddFeatureUsage(string feature)
        {
            var logger = new Statistics.Logger();
            logger.AddFeatureUsage(feature);
        }

        public static void AddError(string error)
        {
            var logger = new Statistics.Logger();
            logger.AddError(error);
        }

        public static void AddPropertyValue(string property, object value)
        {
            var logger = new Statistics.Logger();
            logger.AddPropertyValue(property, value);
        }
    }
}
