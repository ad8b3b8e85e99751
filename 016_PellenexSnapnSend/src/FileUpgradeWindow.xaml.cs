/*
 * Converts old-format markup files in the markup repository folder to the new extension on a
 * background worker, updating a progress bar as it goes. A file is converted only when no file
 * with the new name exists, and the old file is deleted only after conversion returns. Per-file
 * errors are collected and do not stop the loop. When the worker ends, the window closes itself if
 * there were no errors, or shows them with a continue button. The upgrade flag is cleared after
 * the loop, and the Bootstrapper's exit command later saves it.
 */
using Pellenex.Wpf.Themes.CustomWindow;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend
{
    /// <summary>
    /// Interaction logic for FileUpgradeWindow.xaml
    /// </summary>
    public partial class FileUpgradeWindow : PellenexWindow
    {
        public FileUpgradeWindow()
        {
            InitializeComponent();
            this.Loaded += FileUpgradeWindow_Loaded;
        }

        #region Window Events

        /// <summary>
        /// Work starts on Loaded so the window is already visible, and because the worker is
        /// started from the UI thread, its progress and completion handlers run there and may touch
        /// controls.
        /// </summary>
        private void FileUpgradeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            BackgroundWorker bwMarkUpStatusRefresh = new BackgroundWorker();
            bwMarkUpStatusRefresh.WorkerReportsProgress = true;
            bwMarkUpStatusRefresh.DoWork += new DoWorkEventHandler(UpgrageOldMarkups);
            bwMarkUpStatusRefresh.ProgressChanged += new ProgressChangedEventHandler(UpgradeOldMarkupsProgressChanged);
            bwMarkUpStatusRefresh.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpgrageOldMarkupsCompleted);

            bwMarkUpStatusRefresh.RunWorkerAsync();
        }

        private void UpgradeOldMarkupsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        private void UpgrageOldMarkups(object sender, DoWorkEventArgs args)
        {
            // If the flag is off, no Result is set, and the completion handler sees null and just
            // closes the window.
            if (Infrastructure.Properties.Settings.Default.CallFileUpgrade)
            {
                BackgroundWorker senderTask = sender as BackgroundWorker;
                string errorMessages = string.Empty;

                DirectoryInfo markupFolder = new DirectoryInfo(Infrastructure.Properties.Settings.Default.MarkupRepositoryPath);
                FileInfo[] markupFiles = markupFolder.GetFiles("*" + GlobalConstants.Instance.OldSnapnSendFileExtension);
                // Files are matched by the old extension only, so files already renamed are not
                // picked up again.
                for (int i = 0; i < markupFiles.Count(); i++)
                {
                    FileInfo markupFile = markupFiles[i];
                    try
                    {
                        string oldFileName = markupFile.FullName;
                        string newFileName = Path.ChangeExtension(oldFileName, GlobalConstants.Instance.SnapnSendFileExtension);

                        //We need to make sure we replace the old ssf file only when the new ssfx file is created else we would risk the data loss
                        if (!File.Exists(newFileName))
                        {
                            Markup.ConvertSSFToSSFX(oldFileName, newFileName);
                            markupFile.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure adds the file's path and message to the error text, and the
                        // loop moves on to the next file.
                        errorMessages += markupFile.FullName + Environment.NewLine + ex.Message + Environment.NewLine;
                    }

                    // Multiplying before dividing keeps integer precision; with 4 files the
                    // reports are 0, 25, 50 and 75, then 100 after the loop.
                    senderTask.ReportProgress(i * 100 / markupFiles.Count());
                }

                // Cleared even when some files failed, so failed files are not retried on later
                // starts.
                Infrastructure.Properties.Settings.Default.CallFileUpgrade = false;

                senderTask.ReportProgress(100);
                args.Result = errorMessages;
            }
        }

        private void UpgrageOldMarkupsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception outside the per-file try, such as a missing folder, ends the worker
            // with e.Error, and its message is shown instead of the collected list.
            string result = e.Error != null ? e.Error.Message : (string)e.Result;
            if (string.IsNullOrEmpty(result))
            {
                this.Close();
            }
            else
            {
                errorTextBox.Text = result;
                errorLabel.Visibility = Visibility.Visible;
                errorTextBox.Visibility = Visibility.Visible;
                continueButton.Visibility = Visibility.Visible;
            }
        }

        #endregion

        private void continueButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
