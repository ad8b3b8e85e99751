namespace Pellenex.ValvaRo.Preferences.Helpers
{
    using System;
    using System.Threading;
    using global::ValvaRo.Common.Native;

    /// <summary>
    /// Admin and user modes use separate named mutexes, so one of each can run at once but never
    /// two of the same mode.
    /// </summary>
    public class SingleInstanceApplication
    {
        private const string adminGuid = "{8b306bbd-a09b-4bac-8136-d3a10e1cb337}";
        private const string userGuid = "{60E82D43-A032-451B-AA2C-0D71898A5FDE}";

        // Window message is intended to bring the first instance of the currently running application to the foreground.
        public static uint WM_SHOWME { get; private set; }

        // This is supposed to run the mutex named according the string passed (i.e. which means that only
        // one instance of the app can run at once
        // We have two applications we want to run at once (admin and user)
        // but each of only one instance at a time.
        // In order to stop launching another instance of a running application..
        private static Mutex mutex;

        static SingleInstanceApplication()
        {
            WM_SHOWME = Wrappers.RegisterWindowMessage("WM_SHOWME");
        }
        /// <summary>
        /// Set guid - this uniquely identifies the application.
        /// </summary>
        /// <param name="isAdminMode">if set to <c>true</c> [is admin mode].</param>
        public static void SetGuid(bool isAdminMode)
        {
            string guidToUse = isAdminMode ? adminGuid : userGuid;
            // initiallyOwned is false, so ownership is taken only in IsFirst. SetGuid must run
            // before IsFirst or ReleaseMutex.
            mutex = new Mutex(false, guidToUse);
        }

        /// <summary>
        /// Releases this instance of the mutex.
        /// </summary>
        public static void ReleaseMutex()
        {
            // This throws ApplicationException unless the calling thread owns the mutex, which
            // means IsFirst must have returned true on this thread.
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Determines whether this instance is the first instance.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is first; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFirst()
        {
            try
            {

                // A zero timeout makes this a non-blocking check, and a true result means this
                // thread now owns the mutex.
                return mutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (AbandonedMutexException)
            {
                // A previous instance exited without releasing the mutex. This thread now owns it,
                // so it counts as the first instance.
                return true;
            }

        }

        public static void PostMessage()
        {
            // Broadcast so the running instance can bring itself to the foreground. A second
            // instance would call this when IsFirst is false.
            Wrappers.BroadcastRegisteredMessage(WM_SHOWME);
        }
    }
}
