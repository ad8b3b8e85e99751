using System.Collections.Generic;
using System.Threading;

namespace Cyredor.DmLib.Clr
{
    /// <summary>
    /// One instance per module: a module takes its named mutex at start and holds it for the rest of
    /// the process.
    /// </summary>
    public static class ModuleManagement
    {
        private static readonly List<Mutex> held = new List<Mutex>();

        /// <summary>
        /// True when this process now owns the mutex of that name; false when another instance holds it.
        /// </summary>
        public static bool CreateModuleMutex(string name)
        {
            var mutex = new Mutex(true, name, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }

            lock (held)
            {
                held.Add(mutex);
            }

            return true;
        }
    }
}
