/*
 * Holds the filing-option preferences for binding: settings objects and sub-group models, loaded
 * from FinalData by LoadSettings, which the constructor runs before it builds the attachment
 * option list. Property setters raise change notices. The attachment-related setters also notify
 * AttachmentOptions, so the list of default attachment filing choices is rebuilt from whichever of
 * four flags hold "1". The string Value properties write into the pairs already held. Enabling
 * either the move-attachments or the without-attachments option asks the user to confirm, except
 * while LoadSettings runs, which a flag set around its last block tracks. A command forwards
 * filing-category requests to PreferenceCommunicator as a mediator message.
 */
using static Pellenex.ValvaRo.Preferences.Model.Communicator;
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.ViewModels;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// OnPropertyChanged, called by every setter here, comes from NotifyChange; each call passes
    /// the property name as a literal string, so renaming a property needs the matching string
    /// changed too.
    /// </summary>
    public class FilingOptionDefaultsModel : NotifyChange
    {
        #region Private Attributes

        /// <summary>
        /// Each ConfigKeyValuePair field is filled in LoadSettings from the FinalData member of the
        /// same name and stays null until then.
        /// </summary>
        private ConfigKeyValuePair markMsgReviewed;
        private ConfigKeyValuePair notifyParticipants;
        private ConfigKeyValuePair removeMsgAtt;
        private ConfigKeyValuePair fileMessageWithAttachments;
        private ConfigKeyValuePair fileMessageAndCopyAttachments;
        private ConfigKeyValuePair fileAttachmentsOnly;
        private ConfigKeyValuePair fileAttSeparate;
        private ConfigKeyValuePair fileMessageAndMoveAttachments;
        private ConfigKeyValuePair fileMessageWithoutAttachments;
        /// <summary>
        /// Sub-group models are built fresh in LoadSettings rather than taken from FinalData.
        /// </summary>
        private SendLinkFontGroup sendLinkFontGroup;
        private DependentAfterFilingOptions dependentAfterFilingOptions;
        private AutoFilingOptions autoFilingOptions;
        private ConfigKeyValuePair checkForMissingAttach;
        private ConfigKeyValuePair attCheckLookFor;
        private ConfigKeyValuePair attCheckDoNotLookFor;
        private ConfigKeyValuePair fileMessageBeingRepliedTo;
        private ConfigKeyValuePair filingCategories;
        /// <summary>
        /// The empty list from this initializer is replaced in the constructor, and again on every
        /// read of AttachmentOptions.
        /// </summary>
        private List<string> attachmentOptions = new List<string>();
        private ConfigKeyValuePair defaultAttachmentFilingOption;
        private ConfigKeyValuePair dropFoldersPrefix;
        private ConfigKeyValuePair deleteEmptyFiledFolders;
        private DeleteFiledInboxGroup deleteFiledInboxGroup;
        private DeleteFiledFoldersGroup deleteFiledFoldersGroup;
        private DeleteFiledItemsGroup deleteFiledItemsGroup;
        private DeleteFiledSentGroup deleteFiledSentGroup;
        /// <summary>
        /// True only between the two assignments at the end of LoadSettings; while set, the move
        /// and without-attachments Value setters skip their confirmation prompt.
        /// </summary>
        private bool initialiseFileMessageAttachmentsCheckboxes = false;
        #endregion
        #region Constructor

        /// <summary>
        /// The order matters: GetAttachmentOptions reads the Value of four pairs, so LoadSettings
        /// must assign them first or that call throws a NullReferenceException.
        /// </summary>
        public FilingOptionDefaultsModel()
        {
            LoadSettings();
            attachmentOptions = GetAttachmentOptions();
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the mark message review option.
        /// </summary>
        public ConfigKeyValuePair MarkMsgReviewed
        {
            get
            {
                return markMsgReviewed;
            }

            set
            {
                // The notice is raised only when the != comparison finds a different pair, so
                // assigning an equal pair raises nothing.
                if (markMsgReviewed != value)
                {
                    markMsgReviewed = value;
                    OnPropertyChanged("MarkMsgReviewed");
                }
            }
        }

        /// <summary>
        /// Gets or sets the notify participants option.
        /// </summary>
        public ConfigKeyValuePair NotifyParticipants
        {
            get
            {
                return notifyParticipants;
            }

            set
            {
                if (notifyParticipants != value)
                {
                    notifyParticipants = value;
                    OnPropertyChanged("NotifyParticipants");
                }
            }
        }

        /// <summary>
        /// Gets or sets the remove message attachment option.
        /// </summary>
        public ConfigKeyValuePair RemoveMsgAtt
        {
            get
            {
                return removeMsgAtt;
            }

            set
            {
                if (removeMsgAtt != value)
                {
                    removeMsgAtt = value;
                    OnPropertyChanged("RemoveMsgAtt");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for Filing the message with attachment filing option property.
        /// </summary>
        /// <value>
        /// The Filing message with attachment filing option.
        /// </value>
        public ConfigKeyValuePair FileMessageWithAttachments
        {
            get
            {
                return fileMessageWithAttachments;
            }

            set
            {
                if (fileMessageWithAttachments != value)
                {
                    fileMessageWithAttachments = value;
                    OnPropertyChanged("FileMessageWithAttachments");
                    // GetAttachmentOptions never reads this pair, because its entry is always
                    // listed, but the notice still makes bound views re-read AttachmentOptions,
                    // which rebuilds the list.
                    OnPropertyChanged("AttachmentOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for file attachments only filng option property.
        /// </summary>
        /// <value>
        /// The file attachments only filing option.
        /// </value>
        public ConfigKeyValuePair FileAttachmentsOnly
        {
            get
            {
                return fileAttachmentsOnly;
            }

            set
            {
                if (fileAttachmentsOnly != value)
                {
                    fileAttachmentsOnly = value;
                    OnPropertyChanged("FileAttachmentsOnly");
                    // Replacing the pair can change whether "File attachments only" appears in the
                    // option list, so bound lists are told to refresh.
                    OnPropertyChanged("AttachmentOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets file attachments only value.
        /// </summary>
        public string FileAttachmentsOnlyValue
        {
            get
            {
                // Reads through the pair, so it needs LoadSettings to have assigned
                // FileAttachmentsOnly; a null pair throws here.
                return this.FileAttachmentsOnly.Value;
            }
            set
            {
                // Writes into the existing pair instead of replacing it, so the
                // FileAttachmentsOnly setter and its equality guard are bypassed; that is why the
                // notices below are raised by hand, and they are raised even when the value is
                // unchanged.
                this.FileAttachmentsOnly.Value = value;
                OnPropertyChanged("FileAttachmentsOnlyValue");
                OnPropertyChanged("AttachmentOptions");
                // The choice list may have lost or gained an entry, so the bound default selection
                // is told to re-read its value as well.
                OnPropertyChanged("DefaultAttachmentFilingOptionValue");
            }
        }

        /// <summary>
        /// Gets or sets the value for file message and copy attachment filng option property.
        /// </summary>
        /// <value>
        /// The file message and copy attachments filing option.
        /// </value>
        public ConfigKeyValuePair FileMessageAndCopyAttachments
        {
            get
            {
                return fileMessageAndCopyAttachments;
            }

            set
            {
                if (fileMessageAndCopyAttachments != value)
                {
                    fileMessageAndCopyAttachments = value;
                    OnPropertyChanged("FileMessageAndCopyAttachments");
                    OnPropertyChanged("AttachmentOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets file message and copy attachments value.
        /// </summary>
        public string FileMessageAndCopyAttachmentsValue
        {
            get
            {
                return this.FileMessageAndCopyAttachments.Value;
            }
            set
            {
                // Same pattern as FileAttachmentsOnlyValue: the pair is mutated in place and three
                // notices follow without any check for a change.
                this.FileMessageAndCopyAttachments.Value = value;
                OnPropertyChanged("FileMessageAndCopyAttachmentsValue");
                OnPropertyChanged("AttachmentOptions");
                OnPropertyChanged("DefaultAttachmentFilingOptionValue");
            }
        }

        /// <summary>
        /// Gets or sets the value for file message and move attachment filing option property.
        /// </summary>
        /// <value>
        /// The file message and move attachments filing option.
        /// </value>
        public ConfigKeyValuePair FileMessageAndMoveAttachments
        {
            get
            {
                return fileMessageAndMoveAttachments;
            }

            set
            {
                if (fileMessageAndMoveAttachments != value)
                {
                    fileMessageAndMoveAttachments = value;
                    OnPropertyChanged("FileMessageAndMoveAttachments");
                    // The move-attachments flag decides whether "File message and move
                    // attachments" is offered, so the option list is re-queried.
                    OnPropertyChanged("AttachmentOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for file message without attachment filing option property.
        /// </summary>
        /// <value>
        /// The file message without attachments option.
        /// </value>
        public ConfigKeyValuePair FileMessageWithoutAttachments
        {
            get
            {
                return fileMessageWithoutAttachments;
            }

            set
            {
                if (fileMessageWithoutAttachments != value)
                {
                    fileMessageWithoutAttachments = value;
                    OnPropertyChanged("FileMessageWithoutAttachments");
                    // The without-attachments flag decides whether its entry is offered, so the
                    // option list is re-queried.
                    OnPropertyChanged("AttachmentOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for file associted attachments separately preference property.
        /// </summary>
        /// <value>
        /// The value for file attachments separately.
        /// </value>
        public ConfigKeyValuePair FileAttSeparate
        {
            get
            {
                return fileAttSeparate;
            }

            set
            {
                if (fileAttSeparate != value)
                {
                    fileAttSeparate = value;
                    OnPropertyChanged("FileAttSeparate");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for check for missing attachments property.
        /// </summary>
        /// <value>
        /// The value for melink to check missing attachments.
        /// </value>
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
        /// Gets or sets the value for look for keyword property.
        /// </summary>
        /// <value>
        /// The value melink must look for.
        /// </value>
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
        /// Gets or sets the value for do not look for keyword property.
        /// </summary>
        /// <value>
        /// The value melink must not look for.
        /// </value>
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
        /// Gets or sets the model for group box of SendLink Fonts.
        /// </summary>
        public SendLinkFontGroup SendLinkFontGroup
        {
            get
            {
                return sendLinkFontGroup;
            }

            set
            {
                if (sendLinkFontGroup != value)
                {
                    sendLinkFontGroup = value;
                    // Notifies only on a different instance; LoadSettings always assigns a new
                    // instance, so each load raises this notice.
                    OnPropertyChanged("SendLinkFontGroup");
                }
            }
        }

        /// <summary>
        /// Gets or sets the model for Delete Filed Inbox options.
        /// </summary>
        public DeleteFiledInboxGroup DeleteFiledInboxGroup
        {
            get
            {
                return deleteFiledInboxGroup;
            }

            set
            {
                if (deleteFiledInboxGroup != value)
                {
                    deleteFiledInboxGroup = value;
                    OnPropertyChanged("DeleteFiledInboxGroup");
                }
            }
        }

        /// <summary>
        /// Gets or sets the model for Delete Filed Sent options.
        /// </summary>
        public DeleteFiledSentGroup DeleteFiledSentGroup
        {
            get
            {
                return deleteFiledSentGroup;
            }

            set
            {
                if (deleteFiledSentGroup != value)
                {
                    deleteFiledSentGroup = value;
                    OnPropertyChanged("DeleteFiledSentGroup");
                }
            }
        }


        /// <summary>
        /// Gets or sets the model for Delete Filed Items options.
        /// </summary>
        public DeleteFiledItemsGroup DeleteFiledItemsGroup
        {
            get
            {
                return deleteFiledItemsGroup;
            }

            set
            {
                if (deleteFiledItemsGroup != value)
                {
                    deleteFiledItemsGroup = value;
                    OnPropertyChanged("DeleteFiledItemsGroup");
                }
            }
        }


        /// <summary>
        /// Like the other Delete Filed groups, this model is created anew on every LoadSettings
        /// call.
        /// </summary>
        public DeleteFiledFoldersGroup DeleteFiledFoldersGroup
        {
            get
            {
                return deleteFiledFoldersGroup;
            }

            set
            {
                if (deleteFiledFoldersGroup != value)
                {
                    deleteFiledFoldersGroup = value;
                    OnPropertyChanged("DeleteFiledFoldersGroup");
                }
            }
        }

        /// <summary>
        /// Gets or sets the model for Auto Filing Options.
        /// </summary>
        public AutoFilingOptions AutoFilingOptions
        {
            get
            {
                return autoFilingOptions;
            }

            set
            {
                if (autoFilingOptions != value)
                {
                    autoFilingOptions = value;
                    OnPropertyChanged("AutoFilingOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the model for Dependent After Filing Options.
        /// </summary>
        public DependentAfterFilingOptions DependentAfterFilingOptions
        {
            get
            {
                return dependentAfterFilingOptions;
            }

            set
            {
                if (dependentAfterFilingOptions != value)
                {
                    dependentAfterFilingOptions = value;
                    OnPropertyChanged("DependentAfterFilingOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for file message being replied to property.
        /// </summary>
        /// <value>
        /// The value for file message being replied to.
        /// </value>
        public ConfigKeyValuePair FileMessageBeingRepliedTo
        {
            get
            {
                return fileMessageBeingRepliedTo;
            }

            set
            {
                if (fileMessageBeingRepliedTo != value)
                {
                    fileMessageBeingRepliedTo = value;
                    OnPropertyChanged("FileMessageBeingRepliedTo");
                }
            }
        }

        /// <summary>
        /// The users email filing categories.
        /// </summary>
        public ConfigKeyValuePair FilingCategories
        {
            get
            {
                return this.filingCategories;
            }

            set
            {
                if (filingCategories != value)
                {
                    filingCategories = value;
                    OnPropertyChanged("FilingCategories");
                }
            }
        }

        /// <summary>
        /// Gets or sets attachmentOptions for the filing option.
        /// </summary>
        public List<string> AttachmentOptions
        {
            get
            {
                // The list is rebuilt from the current flag values on every read, so a list given
                // to the setter is discarded on the next get.
                this.attachmentOptions = GetAttachmentOptions();
                // Leaves IsUpdateNeeded true after every read, whatever it was before; the getter
                // throws if DefaultAttachmentFilingOption has not been assigned yet.
                if (!this.DefaultAttachmentFilingOption.IsUpdateNeeded)
                {
                    this.DefaultAttachmentFilingOption.IsUpdateNeeded = true;
                }
                return this.attachmentOptions;
            }
            set
            {
                this.attachmentOptions = value;
                OnPropertyChanged("AttachmentOptions");
            }
        }

        /// <summary>
        /// Gets or sets file message without attachments value.
        /// </summary>
        public string FileMessageWithoutAttachmentsValue
        {
            get
            {
                // Returns the pair's stored string, which GetAttachmentOptions compares with "1".
                return this.FileMessageWithoutAttachments.Value;
            }
            set
            {
                // Only enabling ("1") outside LoadSettings is confirmed; "0", any other string, or
                // any value written during initialisation goes straight into the pair.
                if (value == "1" && !initialiseFileMessageAttachmentsCheckboxes)
                {
                    bool? result = CustomMessageBox.Show("Are you sure you want to enable [File message and move attachments and/or File message without attachments] \nAttachments will be removed from filed messages? ", MessageBoxButton.YesNo, "ValvaRo", MessageBoxIcon.Warning);
                    // The result is a nullable bool; only an explicit true stores the value, so
                    // false or null leaves the previous Value in place.
                    if (result == true)
                    {
                        this.FileMessageWithoutAttachments.Value = value;
                    }
                }
                else
                {
                    this.FileMessageWithoutAttachments.Value = value;
                }
                // These notices are raised even when the user declined, so a bound control reads
                // back the unchanged Value rather than the value it tried to set.
                OnPropertyChanged("FileMessageWithoutAttachmentsValue");
                OnPropertyChanged("AttachmentOptions");
                OnPropertyChanged("DefaultAttachmentFilingOptionValue");
            }
        }

        /// <summary>
        /// Gets or sets file message and move attachments value.
        /// </summary>
        public string FileMessageAndMoveAttachmentsValue
        {
            get
            {
                return this.FileMessageAndMoveAttachments.Value;
            }
            set
            {
                // Uses the same rule and the same prompt text as
                // FileMessageWithoutAttachmentsValue; the message names both options together.
                if (value == "1" && !initialiseFileMessageAttachmentsCheckboxes)
                {
                    bool? result = CustomMessageBox.Show("Are you sure you want to enable [File message and move attachments and/or File message without attachments] \nAttachments will be removed from filed messages? ", MessageBoxButton.YesNo, "ValvaRo", MessageBoxIcon.Warning);
                    if (result == true)
                    {
                        // On Yes the pair takes "1", and the next AttachmentOptions read adds
                        // "File message and move attachments".
                        this.FileMessageAndMoveAttachments.Value = value;
                    }
                }
                else
                {
                    this.FileMessageAndMoveAttachments.Value = value;
                }

                // Raised after either branch, including a declined prompt, so the bound checkbox
                // and the choice list re-read the stored values.
                OnPropertyChanged("FileMessageAndMoveAttachmentsValue");
                OnPropertyChanged("AttachmentOptions");
                OnPropertyChanged("DefaultAttachmentFilingOptionValue");
            }
        }

        /// <summary>
        /// Gets or sets the default attachment filing option.
        /// </summary>
        /// <value>
        /// The default attachment filing option.
        /// </value>
        public ConfigKeyValuePair DefaultAttachmentFilingOption
        {
            get
            {
                return this.defaultAttachmentFilingOption;
            }
            set
            {
                // Unlike most setters here, this one has no equality guard, so every assignment
                // raises the notice, even with the same pair.
                defaultAttachmentFilingOption = value;
                OnPropertyChanged("DefaultAttachmentFilingOption");
            }
        }

        /// <summary>
        /// Gets or sets default attachment filing option value.
        /// </summary>
        public string DefaultAttachmentFilingOptionValue
        {
            get
            {
                // Reads through the pair, so DefaultAttachmentFilingOption must be assigned before
                // any binding reads this.
                return this.DefaultAttachmentFilingOption.Value;
            }
            set
            {
                // A null or empty value falls back to "File message with attachments", the entry
                // GetAttachmentOptions always puts first; for example, null stores that string
                // instead of leaving the default blank.
                if (string.IsNullOrEmpty(value))
                {
                    this.DefaultAttachmentFilingOption.Value = "File message with attachments";
                }
                else
                {
                    this.DefaultAttachmentFilingOption.Value = value;
                }

                // Raised even when the fallback replaced the incoming value, so the binding reads
                // back the stored string.
                OnPropertyChanged("DefaultAttachmentFilingOptionValue");
            }
        }

        /// <summary>
        /// Gets or sets saved attachment prefrix value.
        /// </summary>
        public ConfigKeyValuePair DropFoldersPrefix
        {
            get
            {
                return dropFoldersPrefix;
            }

            set
            {
                // Assigned once per LoadSettings from FinalData.DropFoldersPrefix; the guard skips
                // the notice when an equal pair is given.
                if (dropFoldersPrefix != value)
                {
                    dropFoldersPrefix = value;
                    OnPropertyChanged("DropFoldersPrefix");
                }
            }
        }

        /// <summary>
        /// Follows the same guarded-setter pattern and is loaded from
        /// FinalData.DeleteEmptyFiledFolders.
        /// </summary>
        public ConfigKeyValuePair DeleteEmptyFiledFolders
        {
            get
            {
                return this.deleteEmptyFiledFolders;
            }
            set
            {
                if (deleteEmptyFiledFolders != value)
                {
                    deleteEmptyFiledFolders = value;
                    OnPropertyChanged("DeleteEmptyFiledFolders");
                }
            }
        }

        /// <summary>
        /// The expression body builds a new RelayCommand on every read, so each binding that reads
        /// the property gets its own instance.
        /// </summary>
        public ICommand CategoriesUpdateCommand => new RelayCommand<object>(para =>
            {
                // The command parameter is passed on unchanged with the CreateFilingCategoriesView
                // message; what handles it is decided by the colleagues registered with
                // PreferenceCommunicator.
                PreferenceCommunicator.NotifyColleagues(MediatorMessage.CreateFilingCategoriesView, para);
            });
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the AttachmentOptions.
        /// </summary>
        /// <returns></returns>
        public List<string> GetAttachmentOptions()
        {
            // Returns a new list each call, so a list obtained earlier does not change when the
            // flags do.
            List<string> tempAttachmentOptions = new List<string>();
            // Added with no check, so the result always has at least this entry, matching the
            // fallback used by DefaultAttachmentFilingOptionValue.
            tempAttachmentOptions.Add("File message with attachments");

            // Only the exact string "1" counts as enabled; "0", null, "true" or " 1" leave the
            // entry out.
            if (this.FileMessageAndCopyAttachments.Value == "1")
            {
                tempAttachmentOptions.Add("File message and copy attachments");
            }

            if (this.FileAttachmentsOnly.Value == "1")
            {
                tempAttachmentOptions.Add("File attachments only");
            }

            if (this.FileMessageAndMoveAttachments.Value == "1")
            {
                tempAttachmentOptions.Add("File message and move attachments");
            }

            if (this.FileMessageWithoutAttachments.Value == "1")
            {
                tempAttachmentOptions.Add("File message without attachments");
            }

            // Order is fixed: with copy and move set to "1" and the other two flags "0", the
            // result is ["File message with attachments", "File message and copy attachments",
            // "File message and move attachments"].
            return tempAttachmentOptions;
        }

        /// <summary>
        /// Loads the Settings.
        /// </summary>
        public void LoadSettings()
        {
            // Logged at Debug level with an empty second argument on each load.
            PreferencesLogger.Instance.Log("Loading FilingOptionDefaultsModel Settings", string.Empty, Pellenex.Diagnostics.ReportLevelType.Debug);
            // Goes through the property setters, so a pair that differs from the current one
            // raises its change notice.
            this.MarkMsgReviewed = FinalData.MarkMsgReviewed;
            this.NotifyParticipants = FinalData.NotifyParticipants;
            this.RemoveMsgAtt = FinalData.RemoveMsgAtt;
            // The attachment pairs are assigned before the four Value properties at the end of
            // this method, which read through them.
            this.FileMessageWithAttachments = FinalData.FileMessageWithAttachments;
            this.FileMessageAndCopyAttachments = FinalData.FileMessageAndCopyAttachments;
            this.FileAttachmentsOnly = FinalData.FileAttachmentsOnly;
            this.FileMessageAndMoveAttachments = FinalData.FileMessageAndMoveAttachments;
            // FinalData's member is spelled FileMessageWithOutAttachments; it feeds this model's
            // FileMessageWithoutAttachments.
            this.FileMessageWithoutAttachments = FinalData.FileMessageWithOutAttachments;
            // Must be in place before anything reads AttachmentOptions or
            // DefaultAttachmentFilingOptionValue, because both getters dereference it.
            this.DefaultAttachmentFilingOption = FinalData.DefaultAttachmentFilingOption;
            this.FileAttSeparate = FinalData.FileAttSeparate;
            this.CheckForMissingAttach = FinalData.CheckForMissingAttach;
            this.AttCheckLookFor = FinalData.AttCheckLookFor;
            this.AttCheckDoNotLookFor = FinalData.AttCheckDoNotLookFor;
            this.FileMessageBeingRepliedTo = FinalData.FileMessageBeingRepliedTo;
            this.FilingCategories = FinalData.FilingCategories;
            this.DeleteEmptyFiledFolders = FinalData.DeleteEmptyFiledFolders;
            this.DropFoldersPrefix = FinalData.DropFoldersPrefix; // Dropped Attachments Prefix
            // Each call replaces the previous group models with new instances, so anything holding
            // the old instances keeps the old objects.
            this.AutoFilingOptions = new AutoFilingOptions();
            this.DependentAfterFilingOptions = new DependentAfterFilingOptions();
            this.DeleteFiledInboxGroup = new DeleteFiledInboxGroup();
            this.DeleteFiledSentGroup = new DeleteFiledSentGroup();
            this.DeleteFiledItemsGroup = new DeleteFiledItemsGroup();
            this.DeleteFiledFoldersGroup = new DeleteFiledFoldersGroup();
            this.SendLinkFontGroup = new SendLinkFontGroup();

            // Set before the Value assignments so a stored "1" for move or without attachments
            // does not open the confirmation prompt during loading.
            this.initialiseFileMessageAttachmentsCheckboxes = true;
            // Sends FinalData's stored values through the Value setters so their value,
            // AttachmentOptions and DefaultAttachmentFilingOptionValue notices are raised.
            this.FileAttachmentsOnlyValue = FinalData.FileAttachmentsOnly.Value;
            this.FileMessageAndCopyAttachmentsValue = FinalData.FileMessageAndCopyAttachments.Value;
            this.FileMessageAndMoveAttachmentsValue = FinalData.FileMessageAndMoveAttachments.Value;
            this.FileMessageWithoutAttachmentsValue = FinalData.FileMessageWithOutAttachments.Value;
            // Cleared so later changes made by the user to the move or without-attachments options
            // are confirmed again.
            this.initialiseFileMessageAttachmentsCheckboxes = false;
        }
        #endregion
    }
}
