using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace Cyredor
{
    /// <summary>
    /// Tells whether the running ValvaRo Outlook add-in is there: it publishes a named block of
    /// shared memory, guarded by the mutex "testmapmutex", whose header holds its version, size
    /// and timestamp as three 32-bit integers.
    /// </summary>
    public static class ProtectionHelper
    {
        private const string MutexName = "testmapmutex";

        /// <summary>
        /// True only when the block named by key is published and its header reads with a
        /// version set. A missing block or mutex, or any failure to read, answers false.
        /// </summary>
        public static bool isSharedMemoryProtectionValid(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            try
            {
                using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting(key, MemoryMappedFileRights.Read))
                using (Mutex mutex = Mutex.OpenExisting(MutexName))
                {
                    mutex.WaitOne();
                    try
                    {
                        using (MemoryMappedViewStream stream = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                        {
                            BinaryReader reader = new BinaryReader(stream);
                            int version = reader.ReadInt32();
                            int size = reader.ReadInt32();
                            int timestamp = reader.ReadInt32();
                            return version != 0;
                        }
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
