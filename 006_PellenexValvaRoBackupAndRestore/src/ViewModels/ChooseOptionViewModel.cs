/*
 * Records whether the user picked backup or restore. Setting either flag to true broadcasts
 * UpdateProcessMode with the matching ProcessMode, and the page becomes valid once either flag is
 * true.
 */
using Pellenex.ValvaRo.BackupAndRestore.Enums;
using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;

namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    /// <summary>
    /// Select Backup or Restore process
    /// </summary>
    public class ChooseOptionViewModel : BaseViewModel
    {
        /// <summary>
        /// Both start false, so the page stays invalid until a choice is made, and the first choice
        /// counts as a change that sends a broadcast.
        /// </summary>
        public ChooseOptionViewModel()
            : base()
        {
            this.isBackup = false;
            this.isRestore = false;
        }

        bool isBackup;

        /// <summary>
        /// Is Backup selected option
        /// </summary>
        public bool IsBackup
        {
            get
            {
                return isBackup;
            }
            set
            {
                // Setting false, or the same value again, sends nothing; only a change to true
                // broadcasts.
                if (isBackup != value)
                {
                    isBackup = value;
                    OnPropertyChanged("IsBackup");     

                    // send message
                    if (isBackup) BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.UpdateProcessMode, Enums.ProcessMode.BackupMode);
                }
            }
        }

        bool isRestore;

        /// <summary>
        /// Is Restore selected option
        /// </summary>
        public bool IsRestore
        {
            get
            {
                return isRestore;
            }
            set
            {
                if (isRestore != value)
                {
                    isRestore = value;
                    OnPropertyChanged("IsRestore");

                    // send message                
                    if (isRestore) BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.UpdateProcessMode, Enums.ProcessMode.RestoreMode);
                }
            }
        }

        /// <summary>
        /// Neither setter clears the other flag, so both can be true at once; validity needs only
        /// one.
        /// </summary>
        internal override bool IsValidPage()
        {
            return (this.IsBackup || this.IsRestore);
        }        
    }
}
