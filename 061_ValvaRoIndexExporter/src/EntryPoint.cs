/*
 * Starts the program on an STA thread, passing the arguments to the single-instance manager.
 */
using System;

namespace ValvaRo.IndexExporter
{
    public class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SingleIntanceManager singleInstanceManager = new SingleIntanceManager();
            singleInstanceManager.Run(args);
        }
    }
}
