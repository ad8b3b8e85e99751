using Pellenex.Diagnostics;

namespace ValvaRo.Viewpoint
{
    /// <summary>
    /// A singleton thread-safe utility functions bundled in a concreate class.
    /// </summary>
    public sealed class ViewpointLogger : Logger
    {
        /// <summary>
        /// ViewpointLogger uses Singleton pattern that ensures that it has one
        /// instance with a global point of access. It defines an Instance operation
        /// that is used by clients to get access to the unique instance.
        /// </summary>
        private static volatile ViewpointLogger uniqueLoggerInstance;
        /// <summary>
        /// Lock shared by creation and release so they never interleave.
        /// </summary>
        private static object syncRoot = new object();


        /// <summary>
        /// Private instructor to impose that class instances could only be created
        /// by the class itself. This is part of implementation the Singleton design pattern.
        /// </summary>
        private ViewpointLogger(string logFileTitle)
            : base(logFileTitle)
        {
        }


        /// <summary>
        /// Returns the unique instance of the class.
        /// A class may only be instantiated from within that class, 
        /// which is the so-called class instance monitoring rule.
        /// This property implements class instance monitoring as well as  
        /// double-checking to create only once the singleton.
        /// </summary>
        public static ViewpointLogger Instance
        {
            get
            {
                // Double-checked creation: volatile makes the unlocked read see a fully built
                // instance, and the second check inside the lock stops two threads from both
                // creating one.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new ViewpointLogger("ViewPoint");
                        }
                    }
                }
                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// After release, the next Instance access creates a new logger, so a call racing with
        /// release may log to a disposed instance it read earlier.
        /// </summary>
        public static void ReleaseCurrentInstance()
        {
            if (uniqueLoggerInstance != null)
            {
                lock (syncRoot)
                {
                    if (uniqueLoggerInstance != null)
                    {
                        uniqueLoggerInstance.Dispose();
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
    }
}
