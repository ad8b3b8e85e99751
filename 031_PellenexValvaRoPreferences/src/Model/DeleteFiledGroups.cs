using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Binds one folder's "move old items" switch and its age in days, and keeps the lock and
    /// update flags of both config entries in step with the group's own flags (as SendLinkFontGroup).
    /// </summary>
    public abstract class DeleteFiledGroup : NotifyChange
    {
        ConfigKeyValuePair moveOldItems;
        ConfigKeyValuePair maxDays;

        bool isLocked = false;
        bool isUpdateNeeded = false;

        protected DeleteFiledGroup(ConfigKeyValuePair moveOldItems, ConfigKeyValuePair maxDays)
        {
            PreferencesLogger.Instance.Log("Loading settings in " + this.GetType().Name + " constructor");
            this.moveOldItems = moveOldItems;
            this.maxDays = maxDays;

            // The flags are read from the switch only, so the age entry's own flags are ignored on load.
            this.isUpdateNeeded = moveOldItems.IsUpdateNeeded;
            this.isLocked = moveOldItems.IsLocked;
        }

        public ConfigKeyValuePair MoveOldItems
        {
            get { return this.moveOldItems; }
        }

        public ConfigKeyValuePair MaxDays
        {
            get { return this.maxDays; }
        }

        public bool IsEnabled
        {
            get { return this.moveOldItems.IsEnabled; }
        }

        public bool IsMoveOldItems
        {
            get { return PellenexConvert.StringToBoolean(this.moveOldItems.Value); }
            set
            {
                if (this.IsMoveOldItems != value)
                {
                    this.moveOldItems.Value = PellenexConvert.BooleanToString(value);
                    IsUpdateNeeded = true;
                    OnPropertyChanged("IsMoveOldItems");
                }
            }
        }

        public string SelectedMaxDays
        {
            get { return this.maxDays.Value; }
            set
            {
                if (this.maxDays.Value != value)
                {
                    this.maxDays.Value = value;
                    IsUpdateNeeded = true;
                    OnPropertyChanged("SelectedMaxDays");
                }
            }
        }

        public bool IsLocked
        {
            get { return this.isLocked; }
            set
            {
                if (this.isLocked != value)
                {
                    this.isLocked = value;
                    this.moveOldItems.IsLocked = value;
                    this.maxDays.IsLocked = value;
                    OnPropertyChanged("IsLocked");
                }
            }
        }

        public bool IsUpdateNeeded
        {
            get { return this.isUpdateNeeded; }
            set
            {
                if (this.isUpdateNeeded != value)
                {
                    this.isUpdateNeeded = value;
                    this.moveOldItems.IsUpdateNeeded = value;
                    this.maxDays.IsUpdateNeeded = value;
                    OnPropertyChanged("IsUpdateNeeded");
                }
            }
        }
    }

    public class DeleteFiledInboxGroup : DeleteFiledGroup
    {
        public DeleteFiledInboxGroup() : base(FinalData.MoveOldInboxFolderItems, FinalData.MaxDaysInboxFolderItems)
        {
        }
    }

    public class DeleteFiledSentGroup : DeleteFiledGroup
    {
        public DeleteFiledSentGroup() : base(FinalData.MoveOldSentItemsFolderItems, FinalData.MaxDaysSentItemsFolderItems)
        {
        }
    }

    public class DeleteFiledItemsGroup : DeleteFiledGroup
    {
        public DeleteFiledItemsGroup() : base(FinalData.MoveOldFiledItemsFolderItems, FinalData.MaxDaysFiledItemsFolderItems)
        {
        }
    }

    public class DeleteFiledFoldersGroup : DeleteFiledGroup
    {
        public DeleteFiledFoldersGroup() : base(FinalData.MoveOldFiledFolderItems, FinalData.MaxDaysFiledFolderItems)
        {
        }
    }
}
