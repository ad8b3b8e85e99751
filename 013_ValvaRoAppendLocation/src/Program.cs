/*
 * Console entry point that reads a collection path, a location path and a description from exactly
 * three arguments. It always uses the Branch usage type and prints whether LocationAppender
 * succeeded. A static constructor hooks assembly resolution, so dependencies the runtime cannot
 * find are looked up in an x64 or x86 folder that matches the process bitness.
 */
using System;
using System.IO;
using System.Reflection;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace ValvaRo.AppendLocation
{
    public class Program
    {
        static Program()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(LoadAssembly);
        }

        public static void Main(string[] args)
        {

            // Any other argument count, including none, prints usage and leaves the collection
            // untouched. The result is only printed, and no exit code is set.
            if (args.Length == 3)
            {
                string collectionPath = args[0];
                string locationPath = args[1];
                string locationDescription = args[2];
                FilingLocationUsageType usageType = FilingLocationUsageType.Branch;

                Console.WriteLine("collection path: " + collectionPath);
                Console.WriteLine("location path: " + locationPath);
                Console.WriteLine("location description: " + locationDescription);

                LocationAppender locationAppender = new LocationAppender();
               bool ret = locationAppender.AppendLocation(collectionPath, locationPath, locationDescription, usageType);
                Console.WriteLine("Append Location result: " + ((ret) ? "Success" : "Failed"));
            }
            else
            {
                Console.WriteLine("Incorrect arguments passed. Please pass three arguments. Argument1: Collection path, Argument2: location path, Argument3: location description");
                return;
            }
        }
        private static Assembly LoadAssembly(object sender, ResolveEventArgs args)
        {
            Assembly loadedAssembly = null;

            if (args != null && !string.IsNullOrEmpty(args.Name))
            {
                // The first GetDirectoryName gives the folder of the executing assembly and the
                // second gives that folder's parent. For example, app\bin\Tool.exe gives app, so
                // the search folder becomes app\x64 in a 64-bit process.
                string outputPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                string bitness = Environment.Is64BitProcess ? "x64" : "x86";
                string projectPath = Path.Combine(outputPath, bitness);
                string assemblyName = args.Name.Split(new string[] { "," }, StringSplitOptions.None)[0];
                string extension = "dll";
                string assemblyPath = Path.Combine(projectPath, string.Format("{0}.{1}", assemblyName, extension));

                if (File.Exists(assemblyPath))
                {
                    loadedAssembly = Assembly.LoadFrom(assemblyPath);
                }
                else
                {
                    // When no such file exists, the handler returns the assembly that made the
                    // request instead of null.
                    return (args.RequestingAssembly);
                }
            }
            // The result is null only when the event args or the requested name are missing.
            return loadedAssembly;
        }
    }
}
