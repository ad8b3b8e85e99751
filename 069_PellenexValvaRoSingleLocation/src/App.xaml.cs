/*
 * Keeps a single running copy of the app with a named system mutex. If no other process holds the
 * name, it reads an optional location argument and shows the single-location window inside a
 * StartupController scope. Otherwise it asks the running copy to come to the front and shuts down.
 * OnExit closes the mutex handle.
 */
namespace Pellenex.ValvaRo.SingleLocation
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
        private System.Threading.Mutex signleLocationMutex;

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            string mutexName = "ValvaRo.SingleLocation_SINGLE_INSTANCE_MUTEX";
            bool createdNew = true;
            try
            {
                // Opening succeeds only if another process already holds a handle with this name,
                // so reaching the next line means a copy is running.
                this.signleLocationMutex = System.Threading.Mutex.OpenExisting(mutexName);
                createdNew = false;
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                this.signleLocationMutex = new System.Threading.Mutex(false, mutexName);
            }

            if (createdNew)
            {
                base.OnStartup(e);

                string location = string.Empty;
                if (e.Args.Length == 1)
                {
                    location = e.Args[0];
                    if (location.EndsWith("\""))
                    {
                        // Windows argument parsing turns a quoted path with a trailing backslash
                        // into a trailing quote: a quoted C:\Data\ arrives as C:\Data" and becomes
                        // C:\Data\ again. Every quote is replaced, not only the last.
                        location = location.Replace("\"", "\\");
                    }
                }

                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                using (new StartupController("ValvaRo", assembly))
                {
                    SingleLocation window = new SingleLocation(location);
                    window.ShowDialog();
                }
            }
            else
            {
                // App is already running! Inform the current running instance to bring it self in front
                Pellenex.ValvaRo.Collections.Workflow.WindowMessageProcessor.SendActivateMessage();

                // Exit the current instance of the application.
                this.Shutdown();
            }
        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            if (this.signleLocationMutex != null)
            {
                this.signleLocationMutex.Close();
            }

            base.OnExit(e);
        }
    }
}
