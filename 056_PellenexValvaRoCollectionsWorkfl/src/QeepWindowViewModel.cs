/*
 * Backs a small dialog for entering a Qeep address. The constructor seeds QeepPath from the
 * UserSettings value, and the view edits it through the notifying setter. OK or Cancel set the
 * window's DialogResult, close the window and log the outcome. The edited value is only held here;
 * this class does not write it back to the settings.
 */
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    public class QeepWindowViewModel : BindableObject
    {
        /// <summary>
        /// Holds the address shown and edited in the dialog, starting from the stored user setting.
        /// </summary>
        private string path;

        public QeepWindowViewModel()
        {
            this.path = Common.Registry.UserSettings.QeepUrl;
        }

        /// <summary>
        /// Gets or sets the Qeep Url.
        /// </summary>
        public string QeepPath
        {
            get
            {
                return this.path;
            }

            set
            {
                this.path = value;
                this.RaisePropertyChanged("QeepPath");
            }
        }

        /// <summary>
        /// Gets ok button command.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand<object>(paramter =>
                {
                    (paramter as Window).DialogResult = true;
                    (paramter as Window).Close();
                    // The log entry is written after the window has been given its result and
                    // closed.
                    CollectionLogger.Instance.Log("Qeep collection added", string.Empty, Diagnostics.ReportLevelType.Info);
                });
            }
        }

        /// <summary>
        /// Gets cancel button command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>(paramter =>
                {
                    (paramter as Window).DialogResult = false;
                    (paramter as Window).Close();
                    // Cancel mirrors OK with a false result, so the caller can tell the two
                    // outcomes apart.
                    CollectionLogger.Instance.Log("Add Qeep collection window closed", string.Empty, Diagnostics.ReportLevelType.Info);
                });
            }
        }
    }
}
