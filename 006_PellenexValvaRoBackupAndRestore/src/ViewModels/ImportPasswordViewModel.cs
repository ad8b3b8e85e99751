using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
using Pellenex.ValvaRo.BackupAndRestore.Properties;
using System.Windows;

namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    /// <summary>
    /// ViewModel for import password confirmation page
    /// </summary>
    public class ImportPasswordViewModel : BaseViewModel
    {
        public ImportPasswordViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the import password.
        /// </summary>
        public string ImportPassword { private get; set; }

        /// <summary>
        /// Gets the next button text.
        /// </summary>
        public override string NextButtonText
        {
            get
            {
                return Resources.Restore;
            }
        }

        /// <summary>
        /// Determines whether this instance is valid page.
        /// </summary>
        internal override bool IsValidPage()
        {
            // Any non-empty password passes this page. Whether it opens the backup is not tested
            // here, and the password is published on each successful check.
            if (!string.IsNullOrEmpty(ImportPassword))
            {
                BackupAndRestoreCommunicator.NotifyColleagues(Enums.MediatorMessage.UpdateImportPassword, ImportPassword);                
                return true;
            }

            return false;
        }
    }
}
