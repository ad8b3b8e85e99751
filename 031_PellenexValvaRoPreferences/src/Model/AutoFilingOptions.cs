using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Auto-filing of old Inbox and Sent Items messages: each switch with its age in days.
    /// </summary>
    public class AutoFilingOptions : NotifyChange
    {
        private ConfigKeyValuePair enableInboxFolderAutoFiling;
        private ConfigKeyValuePair inboxFilingMessagesOlderThan;
        private ConfigKeyValuePair enableSentItemsFolderAutoFiling;
        private ConfigKeyValuePair sentItemsFilingMessagesOlderThan;

        public AutoFilingOptions()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Binds the shared FinalData pairs, so edits here are what the global Save writes.
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading AutoFilingOptions Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.EnableInboxFolderAutoFiling = FinalData.EnableInboxFolderAutoFiling;
            this.InboxFilingMessagesOlderThan = FinalData.InboxFilingMessagesOlderThan;
            this.EnableSentItemsFolderAutoFiling = FinalData.EnableSentItemsFolderAutoFiling;
            this.SentItemsFilingMessagesOlderThan = FinalData.SentItemsFilingMessagesOlderThan;
        }

        public ConfigKeyValuePair EnableInboxFolderAutoFiling
        {
            get { return this.enableInboxFolderAutoFiling; }
            set
            {
                if (this.enableInboxFolderAutoFiling != value)
                {
                    this.enableInboxFolderAutoFiling = value;
                    this.OnPropertyChanged("EnableInboxFolderAutoFiling");
                }
            }
        }

        public ConfigKeyValuePair InboxFilingMessagesOlderThan
        {
            get { return this.inboxFilingMessagesOlderThan; }
            set
            {
                if (this.inboxFilingMessagesOlderThan != value)
                {
                    this.inboxFilingMessagesOlderThan = value;
                    this.OnPropertyChanged("InboxFilingMessagesOlderThan");
                }
            }
        }

        public ConfigKeyValuePair EnableSentItemsFolderAutoFiling
        {
            get { return this.enableSentItemsFolderAutoFiling; }
            set
            {
                if (this.enableSentItemsFolderAutoFiling != value)
                {
                    this.enableSentItemsFolderAutoFiling = value;
                    this.OnPropertyChanged("EnableSentItemsFolderAutoFiling");
                }
            }
        }

        public ConfigKeyValuePair SentItemsFilingMessagesOlderThan
        {
            get { return this.sentItemsFilingMessagesOlderThan; }
            set
            {
                if (this.sentItemsFilingMessagesOlderThan != value)
                {
                    this.sentItemsFilingMessagesOlderThan = value;
                    this.OnPropertyChanged("SentItemsFilingMessagesOlderThan");
                }
            }
        }
    }
}
