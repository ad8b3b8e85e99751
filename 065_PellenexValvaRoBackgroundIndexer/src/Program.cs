/*
 * Entry point: runs one Indexer only when no other background indexer holds the single-instance
 * mutex, then sets the process error mode before exit.
 */
using System.Security.Cryptography;
using ValvaRo.Common.Native;
using Pellenex.Diagnostics;
using SearchUtilities.Utility;

namespace Pellenex.ValvaRo.BackgroundIndexer
{
	using System.Reflection;
	using Common.Registry;

    public class Program
	{
        /// <summary>
        /// Read from the prerelease settings on each access.
        /// </summary>
        public static bool Debugging => PrereleaseSettings.Debug;

		public static void Main(string[] args)
        {            
            Assembly assembly = Assembly.GetExecutingAssembly();
			using (StartupController controller = new StartupController("ValvaRo", assembly))
            {
				// Another running indexer holds the single-instance mutex: this one does not start.
				if (!controller.Blocked)
				{
					using (Indexer indexer = new Indexer())
					{
						indexer.Execute();
					}
				}
			}

            // SEM_NOGPFAULTERRORBOX keeps Windows from showing its fault dialog if the process
            // crashes while exiting.
            Wrappers.SetErrorMode(NativeMethods.ErrorModes.SEM_NOGPFAULTERRORBOX);
        }
    }
}
