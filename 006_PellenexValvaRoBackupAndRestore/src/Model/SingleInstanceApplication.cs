namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using System;
    using System.Threading;
    using global::ValvaRo.Common.Native;

    /// <summary>
    /// Keeps one wizard running: a named mutex marks the first instance, and a later one
    /// broadcasts a message that brings the first to the front.
    /// </summary>
    public static class SingleInstanceApplication
    {
        private static Mutex mutex;

        static SingleInstanceApplication()
        {
            WM_SHOWME_BACKUPRESTORE = Wrappers.RegisterWindowMessage("WM_SHOWME_BACKUPRESTORE");
        }

        /// <summary>
        /// The message a later instance broadcasts to the first.
        /// </summary>
        public static uint WM_SHOWME_BACKUPRESTORE { get; private set; }

        /// <summary>
        /// Names the mutex; call before IsFirst.
        /// </summary>
        public static void SetGuid(string guid)
        {
            mutex = new Mutex(false, guid);
        }

        /// <summary>
        /// True when this instance now owns the mutex (also when an earlier one ended without
        /// releasing it).
        /// </summary>
        public static bool IsFirst()
        {
            try
            {
                return mutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }

        public static void ReleaseMutex()
        {
            mutex.ReleaseMutex();
        }

        public static void PostMessage()
        {
            Wrappers.BroadcastRegisteredMessage(WM_SHOWME_BACKUPRESTORE);
        }
    }
}
