/*
 * Backs a crash dialog by holding the exception text and an expand/collapse state that sets the
 * details pane height and the toggle caption, raising PropertyChanged so bound views refresh.
 * Three commands end the session in different ways: closing the window, drafting a support mail
 * that contains the exception text, or relaunching the application executable. Each command closes
 * the Window passed as its parameter and then shuts the application down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Outlook = Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Common.Utilities;
using Pellenex.Diagnostics;


namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class CrashMessageBoxViewModel : INotifyPropertyChanged
    {
        private double messageBoxHeight;
        private string expanderHeader;
        private bool expanded;
        private string exceptionText;

        /// <summary>
        /// Starts collapsed, so the setter sets the height to 0 and the header to "Show Details"
        /// before the text is stored.
        /// </summary>
        public CrashMessageBoxViewModel(string exceptiontext)
        {
            this.Expanded = false;
            this.ExceptionText = exceptiontext;
        }

        #region Property

        /// <summary>
        /// Initialised with an empty delegate so OnPropertyChanged can invoke it without a null
        /// check when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public bool Expanded
        {
            get { return expanded; }
            // Setting this also sets MessageBoxHeight (150 when expanded, 0 when collapsed) and
            // ExpanderHeader, and each of those raises its own notification before Expanded does.
            set
            {
                expanded = value;
                if (expanded == true)
                {
                    this.MessageBoxHeight = 150;
                    this.ExpanderHeader = "Hide Details";
                }
                else
                {
                    this.MessageBoxHeight = 0;
                    this.ExpanderHeader = "Show Details";
                }
                OnPropertyChanged("Expanded");
            }
        }

        public string ExpanderHeader
        {
            get { return expanderHeader; }
            set
            {
                expanderHeader = value;
                OnPropertyChanged("ExpanderHeader");
            }
        }

        public double MessageBoxHeight
        {
            get { return messageBoxHeight; }
            set
            {
                messageBoxHeight = value;
                OnPropertyChanged("MessageBoxHeight");
            }
        }

        public string ExceptionText
        {
            get { return exceptionText; }
            set
            {
                exceptionText = value;
                OnPropertyChanged("ExceptionText");
            }
        }

        /// <summary>
        /// Each get returns a new RelayCommand instance, and the handler treats the command
        /// parameter as the dialog Window.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return new RelayCommand<object>(WindowClose); }
        }


        public ICommand ReportCommand
        {
            get { return new RelayCommand<object>(Report); }
        }

        public ICommand RestartCommand
        {
            get { return new RelayCommand<object>(Restart); }
        }



        #endregion

        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Ends the whole application whenever the window it handles begins closing.
        /// </summary>
        public void OnClosing(object sender, CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Report(object parameter)
        {
            CollectionLogger.Instance.Log("Reporting error", string.Empty, ReportLevelType.High);

            // Builds a mail item addressed to support, with the exception text as its body, and
            // displays it for the user to send instead of sending it.
            Outlook.Application oApp = new Outlook.Application();
            Outlook.MailItem mailItem = (Outlook.MailItem)oApp.CreateItem(Outlook.OlItemType.olMailItem);

            mailItem.Recipients.Add("support@helpdesk.example").Resolve();
            mailItem.Subject = "Locations Crash report";
            mailItem.Body = ExceptionText;
            mailItem.Display(Type.Missing);
            (parameter as Window).Close();
            Application.Current.Shutdown();
            CollectionLogger.Instance.Log("Location crash Report mail with exceptions created", string.Empty,
                ReportLevelType.High);

        }


        private void WindowClose(object parameter)
        {
            (parameter as Window).Close();
            Application.Current.Shutdown();
            CollectionLogger.Instance.Log("Crash window closed", string.Empty, ReportLevelType.Normal);
        }


        private void Restart(object parameter)
        {
            CollectionLogger.Instance.Log("Restarting Collection after an error occured", string.Empty, ReportLevelType.Medium);
            (parameter as Window).Close();
            // The executable path goes through ProcessSanitizer before launch, and UseShellExecute
            // false starts it directly as a process rather than through the shell.
            string sanitizedPath = ProcessSanitizer.SanitizeFilePath(PathLocator.LocationsExePath, "exePath");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = sanitizedPath,
                UseShellExecute = false
            });
            // The new instance is started before shutdown, so the relaunch does not depend on this
            // process staying alive.
            Application.Current.Shutdown();
            CollectionLogger.Instance.Log("Restarted Collection after an error occured", string.Empty, ReportLevelType.Medium);
        }

    }
}
