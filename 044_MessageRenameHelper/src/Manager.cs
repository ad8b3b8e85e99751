/*
 * Builds the rename window, binds it to its view model and shows it modally. A closing handler
 * asks the user to confirm before a started, unfinished child process is stopped. A static helper
 * reads string values from the current user's registry hive; the assembly resolver and the tool
 * launcher use it to locate their subfolder.
 */
namespace MessageRenameHelper
{
    using System.Windows;

    class Manager
    {
        MessageRenameView messageRenameView = null;

        MessageRenameViewModel messageRenameViewModel = null;
        public void Show()
        {
            this.messageRenameView = new MessageRenameView();
            this.messageRenameViewModel = new MessageRenameViewModel(this.messageRenameView);
            this.messageRenameView.Closing += this.messageRenameView_Closing;
            this.messageRenameView.DataContext = this.messageRenameViewModel;
            // ShowDialog blocks until the window closes, so Show returns only after the user is
            // done.
            this.messageRenameView.ShowDialog();
        }

        /// <summary>
        /// Returns true only when both the subkey and the value exist; otherwise value keeps
        /// whatever the caller passed in, so callers preset a default.
        /// </summary>
        public static bool GetCurrentUserRegistryValue(string registryPath, string key, ref string value)
        {
            bool found = false;

            Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryPath);
            if (currentUserKey != null)
            {
                try
                {
                    object objValue = currentUserKey.GetValue(key);

                    if (objValue != null)
                    {
                        value = objValue.ToString();
                        found = true;
                    }
                }
                finally
                {
                    // Runs even if GetValue throws, so the opened key is always released.
                    currentUserKey.Close();
                }
            }
            return found;
        }

        private void messageRenameView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Prompts only between launch and exit; before the run starts or after it ends, the
            // window closes without asking.
            if (!this.messageRenameViewModel.ProcessYetToStart && !this.messageRenameViewModel.ProcessEnded)
            {
                MessageBoxResult result = MessageBox.Show("Message rename tool is still running. Are you sure you want to stop it?", "Message rename", MessageBoxButton.YesNo); 
                if (result == MessageBoxResult.Yes)
                {
                    this.messageRenameViewModel.StopRunning();
                }
                else
                {
                    // Declining keeps the window open and leaves the child process running.
                    e.Cancel = true;
                }
            }
        }
    }
}
