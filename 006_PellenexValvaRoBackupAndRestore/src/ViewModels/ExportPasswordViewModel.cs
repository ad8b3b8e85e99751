using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
using Pellenex.ValvaRo.BackupAndRestore.Properties;
using System.Windows;

namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    /// <summary>
    /// View model for export password creation page
    /// </summary>
    public class ExportPasswordViewModel : BaseViewModel
    {
        public ExportPasswordViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the first password.
        /// </summary>
        public string Password1 { private get; set; }

        /// <summary>
        /// Gets or sets the second password.
        /// </summary>
        public string Password2 { private get; set; }

        /// <summary>
        /// Gets the next button text.
        /// </summary>
        public override string NextButtonText
        {
            get
            {
                return Resources.CreateBackup;
            }
        }

        /// <summary>
        /// Determines whether this instance is valid page.
        /// </summary>
        internal override bool IsValidPage()
        {
            // Both entries must be non-empty and equal. string.Equals compares them ordinally and
            // case-sensitively.
            if (!string.IsNullOrEmpty(Password1) && !string.IsNullOrEmpty(Password2) && Password1.Equals(Password2))
            {
                // Validation has a side effect: the password is published on every successful
                // check, and a failed check sends nothing.
                BackupAndRestoreCommunicator.NotifyColleagues(Enums.MediatorMessage.UpdateExportPassword, Password1);                
                return true;
            }

            return false;
        }
    }
}
