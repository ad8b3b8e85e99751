/*
 * Backs a helper dialog whose "don't show" checkbox is stored under the current user's registry.
 * The constructor opens the key and reads the flag. Closing the window, by any route, writes the
 * flag back through the Closing handler, which also closes the key. The close and help commands
 * only act and log. The key field is opened once and used again on close, so the read has to
 * happen before the write.
 */
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class HelperDialogViewModel : BindableObject
    {
        private Window window;
        private bool dontShow;
        private string registryPath;
        private Microsoft.Win32.RegistryKey key;

        /// <summary>
        /// The Closing handler is attached before the registry read, so the key is open by the time
        /// any close can happen.
        /// </summary>
        public HelperDialogViewModel(Window window)
        {
            this.window = window;
            registryPath = PathLocator.HelperDialogRegistry;
            this.window.Closing += Window_Closing;
            GetFromRegistry();
        }

        public ICommand CloseCommand
        {
            get
            {
                // Close raises Closing synchronously, so the flag is saved to the registry before
                // this log line runs.
                return new RelayCommand<object>((e) =>
                {
                    window.Close();
                    CollectionLogger.Instance.Log("Locations helper window closed", string.Empty);
                });
            }
        }

        public bool DontShow
        {
            get { return dontShow; }

            set
            {
                dontShow = value;
                RaisePropertyChanged("DontShow");
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand<object>((e) =>
                {
                    Common.Menu.Invoke.OpenHelpTopicLink("h_locations");

                    CollectionLogger.Instance.Log("Show Help", "h_locations");
                });
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SetToRegistry();
        }

        private void GetFromRegistry()
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, and leaves it
            // writable for SetToRegistry.
            key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryPath);

            // A missing value comes back as null, and Convert.ToBoolean(null) gives false, so the
            // dialog shows by default until the box is ticked and saved.
            DontShow = key != null ? Convert.ToBoolean(key.GetValue("DontShow")) : false;
        }

        private void SetToRegistry()
        {
            // A bool is written as its string form ("True" or "False"), which Convert.ToBoolean
            // reads back on the next construction.
            key.SetValue("DontShow", DontShow);
            key.Close();
        }
    }
}
