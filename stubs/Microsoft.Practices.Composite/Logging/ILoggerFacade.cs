// Stands in for Prism v2's logging facade (Microsoft.Practices.Composite.Logging): the bootstrapper
// writes its steps through it.
using System.Diagnostics;

namespace Microsoft.Practices.Composite.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    public class TraceLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Trace.WriteLine(string.Format("{0}: {1} ({2})", category, message, priority));
        }
    }
}
