using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// What happens to a message after filing, and the options that depend on it.
    /// </summary>
    public class DependentAfterFilingOptions : NotifyChange
    {
        private ConfigKeyValuePair afterFilingOption;
        private ConfigKeyValuePair addFiledCategory;

        public DependentAfterFilingOptions()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Binds the shared FinalData pairs, so edits here are what the global Save writes.
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading DependentAfterFilingOptions Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.AfterFilingOption = FinalData.AfterFilingOption;
            this.AddFiledCategory = FinalData.AddFiledCategory;
        }

        public ConfigKeyValuePair AfterFilingOption
        {
            get { return this.afterFilingOption; }
            set
            {
                if (this.afterFilingOption != value)
                {
                    this.afterFilingOption = value;
                    this.OnPropertyChanged("AfterFilingOption");
                }
            }
        }

        public ConfigKeyValuePair AddFiledCategory
        {
            get { return this.addFiledCategory; }
            set
            {
                if (this.addFiledCategory != value)
                {
                    this.addFiledCategory = value;
                    this.OnPropertyChanged("AddFiledCategory");
                }
            }
        }

        /// <summary>
        /// One of "Move", "AddFileStamp" or "Delete" (the radio buttons' parameters). A filed
        /// category can only be added to a message that stays, so it is off for "Delete".
        /// </summary>
        public string SelectedAfterFilingOption
        {
            get { return this.afterFilingOption.Value; }
            set
            {
                // An unchecked radio button gives null; only the checked one sets the option.
                if (value != null && this.afterFilingOption.Value != value)
                {
                    this.afterFilingOption.Value = value;
                    this.OnPropertyChanged("SelectedAfterFilingOption");
                    this.OnPropertyChanged("IsAddFiledCategoryEnabled");
                }
            }
        }

        public bool IsAddFiledCategoryEnabled
        {
            get { return this.addFiledCategory.IsEnabled && this.afterFilingOption.Value != "Delete"; }
        }
    }
}
