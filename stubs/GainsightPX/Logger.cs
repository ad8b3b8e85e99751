// Stands in for the Gainsight PX SDK's log level setting (GainsightPX.Logger.Level).
namespace GainsightPX
{
    public static class Logger
    {
        public enum Level
        {
            DebugWithConsole
        }
    }
}
