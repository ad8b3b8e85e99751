/*
 * Holds the general filing preferences for a settings view: eleven configuration pairs copied from
 * FinalData, plus the bool and path properties the view binds to. The constructor calls
 * LoadSettings, which assigns each pair through its setter so that bindings are told of changes.
 * It then raises notifications for the derived bool properties that have no backing field. Those
 * bool properties read and write the Value of the pairs on FinalData directly, and turning off the
 * advanced-dialog setting also turns off the force-options setting. The shared config folder path
 * lives in RegistrySettings, and editing it is allowed only while neither the registry lock nor
 * the disable-editing pair is set.
 */
namespace Pellenex.ValvaRo.Preferences.Model
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    using Pellenex.ValvaRo.Preferences.Enums;
    using Pellenex.ValvaRo.Preferences.IO;
    using Pellenex.ValvaRo.Preferences.Logger;
    using Pellenex.ValvaRo.Preferences.Properties;

    public class GeneralFilingPreferencesModel : NotifyChange
    {
        /// <summary>
        /// Each field starts null and is filled by LoadSettings from the constructor. Members that
        /// dereference these pairs, such as ConfigFolderPathEnabled and GetEnableStatus, rely on
        /// that load having run.
        /// </summary>
        private ConfigKeyValuePair doubleClickFiling = null;
        private ConfigKeyValuePair filingPrompt = null;
        private ConfigKeyValuePair conversationHistoryFilingPrompt = null;
        private ConfigKeyValuePair messageRequestandRespopseFilingPrompt = null;
        private ConfigKeyValuePair filingPromptOnCloseInspector = null;
        private ConfigKeyValuePair alwaysFileWithAdvancedFilingDialogData = null;
        private ConfigKeyValuePair forceFilingOptions = null;
        private ConfigKeyValuePair utcFilingTime = null;
        private ConfigKeyValuePair enforceFiling = null;
        private ConfigKeyValuePair showCollectionInQuickFileMenu = null;
        private ConfigKeyValuePair disableEditingSharedConfigPath = null;

        public GeneralFilingPreferencesModel()
        {
            this.LoadSettings();
        }

        // Double Click Filing

        public ConfigKeyValuePair DoubleClickFiling
        {
            get
            {
                return this.doubleClickFiling;
            }

            set
            {
                // The change notification fires only when the new pair differs from the held one
                // by the != comparison, so assigning the same reference raises nothing. The other
                // pair setters follow the same pattern.
                if (this.doubleClickFiling != value)
                {
                    this.doubleClickFiling = value;
                    this.OnPropertyChanged("DoubleClickFiling");
                }
            }
        }

        // Filing Prompt

        public ConfigKeyValuePair FilingPrompt
        {
            get
            {
                return this.filingPrompt;
            }

            set
            {
                if (this.filingPrompt != value)
                {
                    this.filingPrompt = value;
                    this.OnPropertyChanged("FilingPrompt");
                }
            }
        }

        // Conversation History Filing Prompt

        public ConfigKeyValuePair ConversationHistoryFilingPrompt
        {
            get
            {
                return this.conversationHistoryFilingPrompt;
            }

            set
            {
                if (this.conversationHistoryFilingPrompt != value)
                {
                    this.conversationHistoryFilingPrompt = value;
                    this.OnPropertyChanged("ConversationHistoryFilingPrompt");
                }
            }
        }


        // Meeting Request and Response Filing Prompt

        public ConfigKeyValuePair MeetingRequestandResponseFilingPrompt
        {
            get
            {
                // The backing field name differs from the property name; the notification uses the
                // property name, which is the name bindings listen for.
                return this.messageRequestandRespopseFilingPrompt;
            }

            set
            {
                if (this.messageRequestandRespopseFilingPrompt != value)
                {
                    this.messageRequestandRespopseFilingPrompt = value;
                    this.OnPropertyChanged("MeetingRequestandResponseFilingPrompt");
                }
            }
        }

        // Filing Prompt on Close Inspector

        public ConfigKeyValuePair FilingPromptOnCloseInspector
        {
            get
            {
                return this.filingPromptOnCloseInspector;
            }

            set
            {
                if (this.filingPromptOnCloseInspector != value)
                {
                    this.filingPromptOnCloseInspector = value;
                    this.OnPropertyChanged("FilingPromptOnCloseInspector");
                }
            }
        }


        // Max Display Values

        public List<int> MaxDisplay
        {
            // Builds a new list on every read, so a binding that re-reads gets an equal but
            // distinct list.
            get
            {
                return this.MaxDisplayValues();
            }
        }
        
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading GeneralFilingPreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Normal);

            // Each assignment goes through the property setter, so bindings hear only about pairs
            // whose reference changed since the last load.
            this.DoubleClickFiling = FinalData.DoubleClickFiling;
            this.FilingPrompt = FinalData.FilingPrompt;
            this.ConversationHistoryFilingPrompt = FinalData.ConversationHistoryFilingPrompt;
            this.MeetingRequestandResponseFilingPrompt = FinalData.MeetingRequestandResponseFilingPrompt;
            this.FilingPromptOnCloseInspector = FinalData.FilingPromptOnCloseInspector;
            this.AlwaysFileWithAdvancedFilingDialogData = FinalData.AlwaysFileWithAdvancedFilingDialog;
            this.ForceFilingOptions = FinalData.ForceFilingOptions;
            this.UtcFilingTime = FinalData.UtcFilingTime;
            this.EnforceFiling = FinalData.EnforceFiling;
            this.ShowCollectionInQuickFileMenu = FinalData.ShowCollectionInQuickFileMenu;
            this.DisableEditingSharedConfigPath = FinalData.DisableEditingSharedConfigPath;

            // These derived properties read FinalData on each get and are not assigned here.
            // Without these explicit notifications, a reload would leave their bound controls
            // showing old values.
            OnPropertyChanged("AlwaysFileWithAdvancedFilingDialogValue");
            OnPropertyChanged("IsAlwaysShowFilingOptionsEnabled");
            OnPropertyChanged("ForceFilingOptionsValue");
        }
        
        /// <summary>
        /// Ten choices from 5 to 50 in steps of 5, in ascending order.
        /// </summary>
        private List<int> MaxDisplayValues()
        {
            List<int> displayValues = new List<int>();
            displayValues.Add(5);
            displayValues.Add(10);
            displayValues.Add(15);
            displayValues.Add(20);
            displayValues.Add(25);
            displayValues.Add(30);
            displayValues.Add(35);
            displayValues.Add(40);
            displayValues.Add(45);
            displayValues.Add(50);
            return displayValues;
        }


        /// <summary>
        /// No backing field: the getter and setter go straight to
        /// RegistrySettings.SharedConfigPath, and the setter writes and notifies only when the
        /// value differs.
        /// </summary>
        public string ConfigFolderPath
        {
            get
            {
                return RegistrySettings.SharedConfigPath;
            }

            set
            {
                if (RegistrySettings.SharedConfigPath != value)
                {
                    RegistrySettings.SharedConfigPath = value;
                    OnPropertyChanged("ConfigFolderPath");
                }
            }
        }

        public bool ConfigFolderPathEnabled
        {
            get
            {
                // Needs DisableEditingSharedConfigPath to have been loaded by LoadSettings; the
                // pair's Value string is converted to a bool here on each read.
                bool isEditingDisabled = PellenexConvert.StringToBoolean(this.DisableEditingSharedConfigPath.Value);                

                // Enabled only when both flags are false. Lock false and editing-disabled false
                // gives true; either flag true gives false.
                return !(RegistrySettings.SharedConfigPathLock | isEditingDisabled);
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                // A new command is created on each read of the property. Its can-execute check
                // follows ConfigFolderPathEnabled, so browsing is unavailable whenever the path is
                // locked or editing is disabled.
                return new RelayCommand<object>(
                action =>
                {
                    PreferencesLogger.Instance.Log("On FilingPreferencesModel Browse button click", string.Empty, Diagnostics.ReportLevelType.Normal);

                    string selectedFolder = Utilities.OpenBrowser();

                    // A null or empty result from the folder browser leaves the current path
                    // untouched. Otherwise the assignment goes through ConfigFolderPath and is
                    // written to RegistrySettings.
                    if (!string.IsNullOrEmpty(selectedFolder))
                    {
                        this.ConfigFolderPath = selectedFolder;
                    }
                },
                parameter => this.ConfigFolderPathEnabled);
            }
        }

        public ICommand CopyConfigFolderPathToClipboardCommand
        {
            get
            {
                return new RelayCommand<object>(
                action =>
                {
                    // The command is only enabled while the path is non-empty, so a bound control
                    // never copies an empty path.
                    Clipboard.SetText(this.ConfigFolderPath);
                },
                parameter => !string.IsNullOrEmpty(this.ConfigFolderPath));
            }
        }

        // Always File With Advanced Dialog

        public ConfigKeyValuePair AlwaysFileWithAdvancedFilingDialogData
        {
            get
            {
                return this.alwaysFileWithAdvancedFilingDialogData;
            }

            set
            {
                if (this.alwaysFileWithAdvancedFilingDialogData != value)
                {
                    this.alwaysFileWithAdvancedFilingDialogData = value;
                    this.OnPropertyChanged("AlwaysFileWithAdvancedFilingDialogData");
                }
            }
        }

        // Force Filing Options

        public ConfigKeyValuePair ForceFilingOptions
        {
            get
            {
                return this.forceFilingOptions;
            }

            set
            {
                if (this.forceFilingOptions != value)
                {
                    this.forceFilingOptions = value;
                    this.OnPropertyChanged("ForceFilingOptions");
                }
            }
        }

        // UTCFilingTime Time

        public ConfigKeyValuePair UtcFilingTime
        {
            get
            {
                return this.utcFilingTime;
            }

            set
            {
                if (this.utcFilingTime != value)
                {
                    this.utcFilingTime = value;
                    this.OnPropertyChanged("UtcFilingTime");
                }
            }
        }

        // EnforceFiling

        public ConfigKeyValuePair EnforceFiling
        {
            get
            {
                return this.enforceFiling;
            }

            set
            {
                if (this.enforceFiling != value)
                {
                    this.enforceFiling = value;
                    this.OnPropertyChanged("EnforceFiling");
                }
            }
        }

        // ShowCollectionInQuickFileMenu

        public ConfigKeyValuePair ShowCollectionInQuickFileMenu
        {
            get
            {
                return this.showCollectionInQuickFileMenu;
            }

            set
            {
                if (this.showCollectionInQuickFileMenu != value)
                {
                    this.showCollectionInQuickFileMenu = value;
                    this.OnPropertyChanged("ShowCollectionInQuickFileMenu");
                }
            }
        }

        /// <summary>
        /// Reads and writes FinalData.AlwaysFileWithAdvancedFilingDialog directly rather than the
        /// alwaysFileWithAdvancedFilingDialogData field, so the view sees the current stored string
        /// each time.
        /// </summary>
        public bool AlwaysFileWithAdvancedFilingDialogValue
        {
            get
            {
                bool isEnabled = PellenexConvert.StringToBoolean(FinalData.AlwaysFileWithAdvancedFilingDialog.Value);
                return isEnabled;
            }
            set
            {
                FinalData.AlwaysFileWithAdvancedFilingDialog.Value = PellenexConvert.BooleanToString(value);
                // Turning this off also turns ForceFilingOptionsValue off through its setter,
                // which notifies its own binding; turning it on leaves the force option as it was.
                // Example: with both true, setting this to false leaves both reading false.
                if (!value)
                {
                    this.ForceFilingOptionsValue = value;
                }
                OnPropertyChanged("AlwaysFileWithAdvancedFilingDialogValue");
                // IsAlwaysShowFilingOptionsEnabled is computed from this value, so it is notified
                // after every set, even when the value did not change.
                OnPropertyChanged("IsAlwaysShowFilingOptionsEnabled");
            }
        }

        public bool ForceFilingOptionsValue
        {
            get
            {
                // Stored as a string on FinalData and converted on each read, like the
                // advanced-dialog value; no bool is cached.
                bool isEnabled = PellenexConvert.StringToBoolean(FinalData.ForceFilingOptions.Value);
                return isEnabled;
            }
            set
            {
                FinalData.ForceFilingOptions.Value = PellenexConvert.BooleanToString(value);
                OnPropertyChanged("ForceFilingOptionsValue");
            }
        }

        public bool IsAlwaysShowFilingOptionsEnabled
        {
            get
            {
                return this.GetEnableStatus();
            }
        }

        /// <summary>
        /// Administrators see the option enabled whenever the advanced-dialog setting is on; other
        /// users also need the pair's IsEnabled flag. The conditional operator binds loosest, so
        /// the &amp;&amp; applies only to the non-admin branch. Example: a non-admin with IsEnabled
        /// false and value true gets false, while an admin with the same values gets true.
        /// </summary>
        private bool GetEnableStatus()
        {
            return ExeMode.IsAdmin ? this.AlwaysFileWithAdvancedFilingDialogValue : this.AlwaysFileWithAdvancedFilingDialogData.IsEnabled && this.AlwaysFileWithAdvancedFilingDialogValue;
        }

        // DisableEditingSharedConfigPath

        public ConfigKeyValuePair DisableEditingSharedConfigPath
        {
            get
            {
                return this.disableEditingSharedConfigPath;
            }

            set
            {
                if (this.disableEditingSharedConfigPath != value)
                {
                    this.disableEditingSharedConfigPath = value;
                    this.OnPropertyChanged("DisableEditingSharedConfigPath");
                }
            }
        }

    }
}
