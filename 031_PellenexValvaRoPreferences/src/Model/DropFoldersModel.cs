using System.Collections.Generic;

using Pellenex.ValvaRo.Preferences.IO;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Gets and sets the all outlook settings.
    /// </summary>
    public class DropFoldersModel : NotifyChange
    {
        private ConfigKeyValuePair dropFoldersEnable;
        private ConfigKeyValuePair dropFoldersNumber;
        private ConfigKeyValuePair dropFoldersPrefix;

        private ConfigKeyValuePair checkForMissingAttach;
        private ConfigKeyValuePair attCheckLookFor;
        private ConfigKeyValuePair attCheckDoNotLookFor;

        /// <summary>
        /// Constructor
        /// </summary>
        public DropFoldersModel()
        {
            // Values are read once, at construction. Call LoadSettings again after FinalData
            // changes.
            LoadSettings();
        }

        /// <summary>
        /// Gets or sets Drop Folders Enable value
        /// </summary>
        public ConfigKeyValuePair DropFoldersEnable
        {
            get
            {
                return dropFoldersEnable;
            }
            set
            {
                // Compares references. Assigning a different pair object always raises
                // PropertyChanged, even if its contents are equal.
                if (dropFoldersEnable != value)
                {
                    dropFoldersEnable = value;
                    OnPropertyChanged("DropFoldersEnable");
                }
            }
        }

        /// <summary>
        /// Gets or sets Drop Folders Number value
        /// </summary>
        public ConfigKeyValuePair DropFoldersNumber
        {
            get
            {
                return dropFoldersNumber;
            }
            set
            {
                if (dropFoldersNumber != value)
                {
                    dropFoldersNumber = value;
                    OnPropertyChanged("DropFoldersNumber");
                }
            }
        }

        /// <summary>
        /// Gets or sets Drop Folders Prefix value
        /// </summary>
        public ConfigKeyValuePair DropFoldersPrefix
        {
            get
            {
                return dropFoldersPrefix;
            }
            set
            {
                if (dropFoldersPrefix != value)
                {
                    dropFoldersPrefix = value;
                    OnPropertyChanged("DropFoldersPrefix");
                }
            }
        }

        /// <summary>
        /// Gets Drop Folders Number values
        /// </summary>
        public List<int> MaxDisplay
        {
            get
            {
                return MaxDisplayValues();
            }
        }

        /// <summary>
        /// Gets or sets Check for Missing Attachments values
        /// </summary>
        public ConfigKeyValuePair CheckForMissingAttach
        {
            get
            {
                return checkForMissingAttach;
            }
            set
            {
                if (checkForMissingAttach != value)
                {
                    checkForMissingAttach = value;
                    OnPropertyChanged("CheckForMissingAttach");
                }
            }
        }

        /// <summary>
        /// Gets or sets Att Check Look For values
        /// </summary>
        public ConfigKeyValuePair AttCheckLookFor
        {
            get
            {
                return attCheckLookFor;
            }
            set
            {
                if (attCheckLookFor != value)
                {
                    attCheckLookFor = value;
                    OnPropertyChanged("AttCheckLookFor");
                }
            }
        }

        /// <summary>
        /// Gets or sets Att Check DO Not Look For values
        /// </summary>
        public ConfigKeyValuePair AttCheckDoNotLookFor
        {
            get
            {
                return attCheckDoNotLookFor;
            }
            set
            {
                if (attCheckDoNotLookFor != value)
                {
                    attCheckDoNotLookFor = value;
                    OnPropertyChanged("AttCheckDoNotLookFor");
                }
            }
        }

        /// <summary>
        /// Load final setting such as checks for missing attachments, emails to check for attachments and string that indicates no missing attachments.
        /// </summary>
        public void LoadSettings()
        {
            // Only the missing-attachment settings load here. The drop-folder enable, number and
            // prefix fields stay null until a caller sets them.
            Logger.PreferencesLogger.Instance.Log("Loading DropFoldersModel Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.CheckForMissingAttach = FinalData.CheckForMissingAttach;
            this.AttCheckLookFor = FinalData.AttCheckLookFor;
            this.AttCheckDoNotLookFor = FinalData.AttCheckDoNotLookFor;
        }

        /// <summary>
        /// A new list is built on every get. The choices run from 5 to 50 in steps of 5, giving 10
        /// entries.
        /// </summary>
        private List<int> MaxDisplayValues()
        {
            List<int> maxDisplayValues = new List<int>();
            maxDisplayValues.Add(5);
            maxDisplayValues.Add(10);
            maxDisplayValues.Add(15);
            maxDisplayValues.Add(20);
            maxDisplayValues.Add(25);
            maxDisplayValues.Add(30);
            maxDisplayValues.Add(35);
            maxDisplayValues.Add(40);
            maxDisplayValues.Add(45);
            maxDisplayValues.Add(50);
            return maxDisplayValues;
        }
    }
}
