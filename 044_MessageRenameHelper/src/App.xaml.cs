/*
 * Hooks assembly resolution first, then shows the rename window modally from the Manager. The
 * resolver looks for an assembly it cannot find in a subfolder of the install directory, and a
 * value in the current user's registry names that subfolder.
 */
using System;
using System.Reflection;
using System.Windows;

namespace MessageRenameHelper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered before the window is built, so assemblies that the window's code needs
            // can already be found in the subfolder.
            AppDomain.CurrentDomain.AssemblyResolve += LoadAssembly;
            base.OnStartup(e);
            Manager manager = new Manager();
            manager.Show();
        }

        private Assembly LoadAssembly(object sender, ResolveEventArgs args)
        {
            Assembly result = null;
            if (args != null && !string.IsNullOrEmpty(args.Name))
            {
                // Parent of the folder holding the running assembly, e.g. C:\App\bin\Helper.exe
                // gives C:\App.
                var baseDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                string outlookBitNess = string.Empty;
                // If the key or value is missing, outlookBitNess stays empty and Path.Combine then
                // returns baseDir itself.
                Manager.GetCurrentUserRegistryValue("Software\\Pellenex\\ValvaRo", "Outlook Bitness", ref outlookBitNess);
                var requiredFolder = System.IO.Path.Combine(baseDir, outlookBitNess);
                var dllFilename = args.Name.Split(new[] { "," }, StringSplitOptions.None)[0];
                var fileExtension = "dll";
                var filePath = System.IO.Path.Combine(requiredFolder, string.Format("{0}.{1}", dllFilename, fileExtension));
                if (System.IO.File.Exists(filePath))
                {
                    result = System.Reflection.Assembly.LoadFrom(filePath);
                }
                else
                {
                    // Null tells the runtime this handler could not supply the assembly.
                    return null;
                }
            }
            return result;
        }
    }
}
