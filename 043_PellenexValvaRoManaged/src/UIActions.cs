/*
 * Turns Outlook ribbon and menu clicks into add-in work: opening web help pages and helper
 * executables, filing the explorer selection or the open inspector item, attaching comments, and
 * setting review tags. Filing happens either silently with default settings or through a filing
 * dialog. Static entry points and the instance dispatcher ControlCommonAction route a control name
 * or quick-file tag to a handler. Each handler fetches COM objects from Connect.Application,
 * passes them to filing or UI helpers, and releases them in finally blocks, items before their
 * owning selection or inspector. The class keeps no state of its own: switches come from
 * UserSettings and Connect, and progress and failures go to ManagedAddInLogger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using Common.Registry;
using Common.Menu;
using ValvaRo.Common.Native;
using Microsoft.Win32;
using ValvaRo.Telemetry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.FilingUI.Model;
using Pellenex.ValvaRo.FilingUI.OutlookMethods;
using Pellenex.UserInterface;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// Static and instance members live side by side here: ControlCommonAction and the private
    /// handlers it calls need an object, while the other public methods are called on the type.
    /// </summary>
    public class UIActions
    {

        #region Public Methods
        /// <summary>
        /// Gets a value indicating, whether it is internal PellenexIM installation or not
        /// </summary>
        public static bool InstallationInternal
        {
            // Each read creates and disposes a new InstallationIdentification, so the value is
            // fetched again on every access instead of being cached.
            get
            {
                using (Common.Registry.InstallationIdentification installationIdentification = new InstallationIdentification())
                {
                    return installationIdentification.InstallationInternal;
                }
            }
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        public static string ProductVersion
        {
            // Like InstallationInternal, opens a fresh InstallationIdentification per read, and
            // the using block disposes it before the string is handed back.
            get
            {
                using (Common.Registry.InstallationIdentification installationIdentification = new InstallationIdentification())
                {
                    return installationIdentification.ProductVersion;
                }
            }
        }

        /// <summary>
        /// Launches the executable
        /// </summary>
        /// <param name="executableName"></param>
        public static void LaunchExecutable32Bit(string executableName)
        {
            // Helper programs live in architecture subfolders of the installation directory, and
            // this variant always picks the x86 one.
            string myLocation = Common.Locations.Locator.InstallationDirectory;
            // For "SnapnSend.exe" the path becomes the installation directory followed by
            // x86\SnapnSend.exe.
            string fullName = Path.Combine(myLocation, "x86", executableName);

            try
            {
                // The combined path goes through ProcessSanitizer before Process.Start sees it;
                // any exception that method throws is not caught here and reaches the caller.
                string sanitizedPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(fullName, "executablePath");
                // The returned Process is discarded, so the method does not wait for the helper to
                // exit.
                System.Diagnostics.Process.Start(sanitizedPath);
            }
            catch (System.ComponentModel.Win32Exception launchEx)
            {
                // Only Win32Exception lands here, which Process.Start raises when Windows cannot
                // start the file, for example when it does not exist. It is logged at Info level,
                // not rethrown, and the message box shows the path as built above rather than the
                // sanitized one.
                ManagedAddInLogger.Instance.Log("Failed to launch the following executable.\n" + fullName, launchEx, ReportLevelType.Info);
                System.Windows.Forms.MessageBox.Show(Resource1.WarningFailedToLaunchExe + "\n" + fullName, "ValvaRo");
            }
        }

        /// <summary>
        /// Launches the executable in 64bit machine
        /// </summary>
        /// <param name="executableName"></param>
        public static void LaunchExecutable64Bit(string executableName)
        {
            // Same flow as LaunchExecutable32Bit but resolves the executable under the x64
            // subfolder; within this class ControlCommonAction only ever calls the 32-bit variant.
            string myLocation = Common.Locations.Locator.InstallationDirectory;
            string fullName = Path.Combine(myLocation, "x64", executableName);

            try
            {
                string sanitizedPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(fullName, "executablePath");
                System.Diagnostics.Process.Start(sanitizedPath);
            }
            catch (System.ComponentModel.Win32Exception launchEx)
            {
                // Failure handling matches the 32-bit launcher: logged at Info level, reported in
                // a message box, and swallowed.
                ManagedAddInLogger.Instance.Log("Failed to launch the following executable.\n" + fullName, launchEx, ReportLevelType.Info);
                System.Windows.Forms.MessageBox.Show(Resource1.WarningFailedToLaunchExe + "\n" + fullName, "ValvaRo");
            }
        }

        /// <summary>
        /// AlwaysExecuteAction for the control, implikements the operation on the available ribbon control buttons execution
        /// </summary>
        /// <param name="controlName">Name of the control for which OnAlwaysExecuteAction is being called</param>
        public static void AlwaysExecuteAction(string controlName)
        {
            // Logged before any work, so every click leaves a trace even when the control name
            // later turns out to be unknown.
            ManagedAddInLogger.Instance.Log("On action always execute event of ribbon control", controlName, ReportLevelType.Info);

            try
            {
                // Usage is recorded with an "ma::" prefix before the switch, so unknown control
                // names are counted too; for example "OnlineHelp" is recorded as "ma::OnlineHelp".
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("ma::" + controlName);
                // A C# string switch compares case-sensitively, so "onlinehelp" would fall through
                // to the default branch.
                switch (controlName)
                {
                    case "QuickGuide":
                        // Six help buttons map to a web feature key for Invoke.WebFeature, and
                        // button name and key differ: QuickGuide opens "getting-started" and
                        // OnlineHelp opens "manuals".
                        Invoke.WebFeature("getting-started");
                        break;
                    case "OnLineTutorials":
                        Invoke.WebFeature("tutorials");
                        break;
                    case "OnlineHelp":
                        Invoke.WebFeature("manuals");
                        break;
                    case "MMHomePage":
                        Invoke.WebFeature("home");
                        break;
                    case "ContactPellenex":
                        Invoke.WebFeature("support");
                        break;
                    case "PrivacyPolicy":
                        Invoke.WebFeature("privacy");
                        break;
                    // ManageKeys and CheckForUpdates are the only entries in this switch that do
                    // not open a web feature.
                    case "ManageKeys":
                        Invoke.ManageKeys();
                        break;
                    case "CheckForUpdates":
                        // No direct call is made: a registered window message is broadcast by
                        // name, so any window that registered the same string can carry out the
                        // update check.
                        Wrappers.BroadcastRegisteredMessage("ValvaRo-CheckForUpdates-Message");
                        break;
                    default:
                        // An unknown name is treated as an error, logged and shown to the user,
                        // but no exception is raised.
                        ManagedAddInLogger.Instance.Log("Event handler not found for the control: " + controlName, controlName, ReportLevelType.Error);
                        System.Windows.Forms.MessageBox.Show("Event handler not found for the control: " + controlName, "ValvaRo");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure from a handler or from the usage logger is logged with the control
                // name in parentheses, while the message box shows only the generic text.
                ManagedAddInLogger.Instance.Log(Resource1.ExceptionInActionEvent + " (" + controlName + ")", ex, ReportLevelType.Error);
                System.Windows.Forms.MessageBox.Show(Resource1.ExceptionInActionEvent, "ValvaRo");
            }
            finally
            {
                // Flushing in finally writes out this click's log entries whether the handler
                // succeeded, threw, or hit the default branch.
                ManagedAddInLogger.Instance.Flush();
            }
        }

        /// <summary>
        /// Retrieves the search value from the contact card and returns it
        /// </summary>
        /// <param name="contactCard"></param>
        /// <param name="isEmailAddress"></param>
        /// <returns></returns>
        public static string GetSearchTermFromContactCard(Microsoft.Office.Core.IMsoContactCard contactCard, ref bool isEmailAddress)
        {
            // These defaults are what every card type not handled below returns: an empty string
            // with isEmailAddress false.
            string searchTerm = string.Empty;
            // isEmailAddress is a ref parameter and is reset here, so whatever value the caller
            // passed in never survives.
            isEmailAddress = false;
            if (contactCard.AddressType == Microsoft.Office.Core.MsoContactCardAddressType.msoContactCardAddressTypeOutlook)
            {
                // Outlook-type cards carry an address entry ID rather than an address; the session
                // resolves it and the entry's display Name becomes the provisional search term.
                Microsoft.Office.Interop.Outlook.AddressEntry name = Connect.Application.Session.GetAddressEntryFromID(contactCard.Address);

                // If the ID resolves to nothing the term stays empty, and the comparisons below
                // can then only match an empty address.
                if (name != null)
                {
                    searchTerm = name.Name;
                }

                // For contacts Outlook does not know, the resolved name is compared with the
                // addresses on the message hosting the card, to find the display name used there.
                if (contactCard.CardType == Microsoft.Office.Core.MsoContactCardType.msoContactCardTypeUnknownContact)
                {
                    // The card's Parent is used only when it is a MailItem; with any other parent
                    // the provisional term is returned unchanged.
                    Microsoft.Office.Interop.Outlook.MailItem mailItem = contactCard.Parent as Microsoft.Office.Interop.Outlook.MailItem;
                    if (mailItem != null)
                    {
                        foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mailItem.Recipients)
                        {
                            if (searchTerm == recipient.Address)
                            {
                                return recipient.Name;
                            }
                        }
                        // Recipients are checked before the sender; only a sender match flags the
                        // result as e-mail based, while still returning the sender's display name.
                        if (mailItem.SenderEmailAddress == searchTerm)
                        {
                            isEmailAddress = true;
                            return mailItem.SenderName;
                        }
                    }
                }
            }
            else if (contactCard.AddressType == Microsoft.Office.Core.MsoContactCardAddressType.msoContactCardAddressTypeSMTP)
            {
                // SMTP cards already hold a plain address, which is returned as-is and flagged as
                // an e-mail address.
                isEmailAddress = true;
                searchTerm = contactCard.Address;
            }

            // Reached for Outlook cards without a recipient or sender match, for SMTP cards, and
            // for all other address types, which give an empty string.
            return searchTerm;
        }

        /// <summary>
        /// Evaluates the quick file menu to be shown
        /// </summary>
        /// <returns></returns>
        public static bool IsQuickFileMenuTobeShown()
        {
            // Either setting alone shows the menu; it is hidden only when
            // AlwaysFilewithAdvancedFilingDialog and ForceFilingOptions are both false.
            return UserSettings.AlwaysFilewithAdvancedFilingDialog || UserSettings.ForceFilingOptions;
        }

        /// <summary>
        /// Passes UserSettings.EnableSearch through with no caching or default of its own.
        /// </summary>
        public static bool GetEnableSearchRegistryValue()
        {
            return UserSettings.EnableSearch;
        }

        /// <summary>
        /// Check if filing prompt should be excluded on the property of mail item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>        
        public static bool IsFilingDialogPromptExclude(object item)
        {
            // Starts false, so items of other types and any failure before a match leave the
            // filing prompt enabled.
            bool skipFilingPrompt = false;
            // Only mail, meeting and appointment items are examined; tasks, contacts and any other
            // object return false straight away.
            if (item is Microsoft.Office.Interop.Outlook.MailItem || item is Microsoft.Office.Interop.Outlook.MeetingItem || item is Microsoft.Office.Interop.Outlook.AppointmentItem)
            {
                // dynamic lets one code path read propertyAccessor and Recipients from any of the
                // three COM item types, with the member lookup done at run time.
                dynamic mailItem = item;
                try
                {
                    // Custom properties check
                    string customProperty = UserSettings.FilingPromptExclude;
                    // An empty FilingPromptExclude setting turns the custom-property check off
                    // entirely.
                    if (!string.IsNullOrEmpty(customProperty))
                    {
                        // The presence of the named property is enough to skip the prompt; its
                        // value is not examined.
                        if (Message.DoesCustomPropertyExist(mailItem.propertyAccessor, customProperty))
                        {
                            skipFilingPrompt = true;
                            ManagedAddInLogger.Instance.Log("CustomProperty for FilingPromptExclude is available", "Skipping the filing prompt", ReportLevelType.Info);
                        }
                    }

                    // recepients regex check
                    string recepientPattern = UserSettings.FilingPromptSkipOnRecipientPattern;
                    // The recipient pattern is tried only when the property check has not already
                    // decided, and an empty pattern turns this check off.
                    if (!skipFilingPrompt && !string.IsNullOrEmpty(recepientPattern))
                    {
                        foreach (Microsoft.Office.Interop.Outlook.Recipient recepient in mailItem.Recipients)
                        {
                            string lowerAddress = recepient.Address.ToLower();
                            Regex regExp = new Regex(recepientPattern, RegexOptions.IgnoreCase);
                            var match = regExp.Match(lowerAddress);
                            if (match.Success)
                            {
                                // The first match on either address form sets the flag and ends
                                // the loop, so later recipients are not inspected.
                                skipFilingPrompt = true;
                                ManagedAddInLogger.Instance.Log("Recipient for FilingPromptSkipOnRecipientPattern is matched", "Skipping the filing prompt", ReportLevelType.Info);
                                break;
                            }
                            else
                            {
                                // When the stored Address does not match, for example because it
                                // is not in SMTP form, the SMTP address from
                                // Message.GetSmtpRecipientAddress is tried with the same regex; an
                                // empty result skips this recipient.
                                string smtpRecepientAddress = Message.GetSmtpRecipientAddress(recepient);
                                if (!string.IsNullOrEmpty(smtpRecepientAddress))
                                {
                                    // The SMTP address is matched without lowercasing and relies
                                    // on IgnoreCase alone.
                                    var matchSmtp = regExp.Match(smtpRecepientAddress);
                                    if (matchSmtp.Success)
                                    {
                                        skipFilingPrompt = true;
                                        ManagedAddInLogger.Instance.Log("Smtp Recipient for FilingPromptSkipOnRecipientPattern is matched", "Skipping the filing prompt", ReportLevelType.Info);
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // An invalid pattern, a COM failure or a null Address all end up here. The
                    // exception is logged rather than rethrown, and the decision reached so far is
                    // returned.
                    ManagedAddInLogger.Instance.Log("IsFilingDialogPromptExclude failed", ex, ReportLevelType.Error);
                }
            }

            return skipFilingPrompt;
        }

        /// <summary>
        /// Gets value of registry missing attachment identification feature setting
        /// </summary>
        /// <returns></returns>
        public static bool IsMissingAttachmentCheckNeeded()
        {
            // Requires the setting and a Connect.OutlookVersion below 15: version 14 with the
            // setting on gives true, while version 16 gives false whatever the setting.
            return UserSettings.CheckForMissingAttach && Connect.OutlookVersion < 15;
        }
        

        /// <summary>
        /// Invokes the QuickFile function in explorer for its outlook items
        /// </summary>
        /// <param name="quickFileTag"></param>
        public static void OnQuickFileExplorerEmails(string quickFileTag)
        {
            // Start time for the elapsed-time entry written in the outer finally.
            DateTime timeNow = DateTime.Now;

            // The ribbon tag is decoded into a telemetry context whose Guid labels both log
            // entries and is also handed to FileMessagesWithDefaultSettings.
            QuickFileTelemetryContext qfTelemetryContext = TelemetryHelper.DecodeQuickFileTag(quickFileTag);
           
            ManagedAddInLogger.Instance.Log("OnQuickFileExplorerEmails START (location)",
                qfTelemetryContext.Guid, ReportLevelType.Info);

            // The selection is taken once from the active explorer and is owned by this method,
            // which releases it in the outer finally.
            Microsoft.Office.Interop.Outlook.Selection selection = Connect.Application.ActiveExplorer().Selection;
            try
            {
                ObservableCollection<object> selectedOutlookItems = new ObservableCollection<object>();
                try
                {
                    // With conversation filing enabled, or with nothing selected, the item list
                    // comes from GetSelectedMessages; otherwise each selected object is copied
                    // as-is.
                    if (UserSettings.EnableFilingConversation || selection.Count == 0)
                    {
                        // GetSelectedMessages returns a dictionary keyed by item collections; only
                        // the first key is used and its bool value is ignored.
                        selectedOutlookItems = ((Dictionary<ObservableCollection<object>, bool>)Pellenex.ValvaRo.FilingUI.Utilities.GetSelectedMessages(selection)).Keys.FirstOrDefault();
                    }
                    else
                    {
                        foreach (object selectedItem in selection)
                        {
                            selectedOutlookItems.Add(selectedItem);
                        }
                    }


                    FilingProcessor filingProcessor = new FilingProcessor();
                    // No dialog is shown; the items are handed over together with the explorer
                    // filing mode and the decoded telemetry context.
                    filingProcessor.FileMessagesWithDefaultSettings(selectedOutlookItems, qfTelemetryContext.Guid,
                        FilingMode.ExplorerFiling, qfTelemetryContext);
                }
                finally
                {
                    //Release each mail item in the selection
                    foreach (object element in selectedOutlookItems)
                    {
                        // Each collected item is released even when filing throws, and before the
                        // selection itself is released below.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(element)) System.Runtime.InteropServices.Marshal.ReleaseComObject(element);
                    }
                }
            }
            finally
            {
                // Runs after the items are released and even on failure, so the DONE entry is
                // written for failed runs too.
                if (System.Runtime.InteropServices.Marshal.IsComObject(selection)) System.Runtime.InteropServices.Marshal.ReleaseComObject(selection);
                ManagedAddInLogger.Instance.Log("OnQuickFileExplorerEmails DONE (seconds)",

                    (DateTime.Now - timeNow).Seconds.ToString(), ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Invokes the QuickFile function in inspector for its outlook item
        /// </summary>
        /// <param name="quickFileTag"></param>
        public static void OnQuickFileInspectorEmail(string quickFileTag)
        {
            // Start time for the DONE entry in the outer finally, as in the explorer variant.
            DateTime timeNow = DateTime.Now;

            QuickFileTelemetryContext qfTelemetryContext = TelemetryHelper.DecodeQuickFileTag(quickFileTag);

            ManagedAddInLogger.Instance.Log("OnQuickFileInspectorEmail START (location)",
               qfTelemetryContext.Guid, ReportLevelType.Info);

            // The active inspector is fetched once, and its CurrentItem is the only item filed.
            Microsoft.Office.Interop.Outlook.Inspector inspector = Connect.Application.ActiveInspector();
            try
            {
                object selectedOutlookItem = inspector.CurrentItem;
                // Release the message object after processing
                try
                {
                    // Wrapping the single item in a collection lets the inspector path reuse the
                    // same default-settings filing routine as the explorer path.
                    ObservableCollection<object> selectedMessages = new ObservableCollection<object>();
                    selectedMessages.Add(selectedOutlookItem);


                    FilingProcessor filingProcessor = new FilingProcessor();
                    filingProcessor.FileMessagesWithDefaultSettings(selectedMessages, qfTelemetryContext.Guid, FilingMode.InspectorFiling, qfTelemetryContext);

                    // The inspector closes only when the after-filing choice deletes or moves the
                    // message; olDiscard closes it without saving pending edits.
                    if (Pellenex.ValvaRo.FilingUI.Utilities.IsDeleteOrMoveAfterFilingSelected())
                    {
                        ManagedAddInLogger.Instance.Log("OnQuickFileInspectorEmail closing inspector view", string.Empty, ReportLevelType.Info);
                        inspector.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                    }
                }
                finally
                {
                    // The item is released in the inner finally, before the inspector that
                    // produced it.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(selectedOutlookItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(selectedOutlookItem);
                }
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inspector)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inspector);
                ManagedAddInLogger.Instance.Log("OnQuickFileInspectorEmail DONE (seconds)",
                   (DateTime.Now - timeNow).Seconds.ToString(), ReportLevelType.Info);
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Handles the response from the Outlook application for the control or button being clicked.
        /// </summary>
        /// <param name="controlName">Name of the control (button) that was clicked.</param>
        public void ControlCommonAction(string controlName)
        {
            // Instance-level dispatcher for ribbon buttons. Unlike AlwaysExecuteAction it has no
            // catch and records no feature usage, so exceptions reach the caller.
            switch (controlName)
            {
                #region QuickFile
                // Six explorer-side controls, covering mail, multiple mails, appointments and
                // recurring appointments, share the explorer filing dialog.
                case "FileEmailsExplorer":
                case "ContextFileEmailWithOptions":
                case "ContextFileMultipleEmailsWithOptions":
                case "ContextFileAppointmentWithOptions":
                case "FileEmailsAppointmentExplorer":
                case "FileEmailsRecAppointmentExplorer":
                    ShowExplorerFilingDialog();
                    break;
                #endregion
                #region Explorer Filing
                // The inspector variant works on the single item open in the active inspector.
                case "FileEmailsInspector":
                    ShowInspectorFilingDialog();
                    break;
                #endregion
                #region Search
                case "SearchButton":
                    Invoke.Search(true);
                    break;
                // The two status buttons open nothing directly; each broadcasts a registered
                // message by name for whichever window registered that string.
                case "SearchStatus":
                    Wrappers.BroadcastRegisteredMessage("Pellenex-ValvaRo-Console-Show-Search");
                    break;
                case "FilingStatus":
                    Wrappers.BroadcastRegisteredMessage("Pellenex-ValvaRo-Console-Show");
                    break;
                #endregion
                #region Comment
                // Comment handlers differ in where they take the item from: the inline reply, the
                // explorer selection, or the active inspector.
                case "CommentInlineButton":
                    OnCommentInlineButton();
                    break;
                case "ReviewExplorerButton":
                    OnReviewExplorerButton();
                    break;
                // Appointment and recurring-appointment comment buttons reuse the explorer
                // handler, which works on whatever the selection holds.
                case "CommentButtonRecAppointment":
                case "CommentExplorerButton":
                case "CommentButtonAppointment":
                    OnCommentExplorerButton();
                    break;
                case "ReviewInspectorButton":
                    OnReviewInspectorButton();
                    break;
                case "CommentComposeButton":
                case "CommentInspectorButton":
                    OnCommentInspectorButton();
                    break;
                #endregion
                #region Advanced menu
                // Collections, backup/restore and SnapnSend are separate helper programs, all
                // started from the x86 folder.
                case "Collections":
                    LaunchExecutable32Bit("ValvaRo.Collections.exe");
                    break;

                case "BackupAndRestoreSettings":
                    LaunchExecutable32Bit("ValvaRo.BackupAndRestore.exe");
                    break;

                case "Preferences":
                    // Preferences opens in-process, with the active Outlook window passed along.
                    Pellenex.ValvaRo.Preferences.Manager.Show(false, Connect.Application.ActiveWindow());
                    break;

                case "SnapnSendButton":
                    LaunchExecutable32Bit("SnapnSend.exe");
                    break;
                #endregion
                #region Help
                case "AboutValvaRo":
                    Invoke.AboutBox();
                    break;
                #endregion
                #region Exception handlers
                // Same handling of unknown controls as AlwaysExecuteAction: logged as an error and
                // shown in a message box.
                default:
                    ManagedAddInLogger.Instance.Log("Event handler not found for the control: " + controlName, controlName, ReportLevelType.Error);
                    System.Windows.Forms.MessageBox.Show("Event handler not found for the control: " + controlName, "ValvaRo");
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Launches file dialog when explorer is active.
        /// </summary>
        private void ShowExplorerFilingDialog()
        {
            // Gathers the selection the same way as OnQuickFileExplorerEmails, but sends the items
            // to the interactive filing dialog instead of default-settings filing.
            Microsoft.Office.Interop.Outlook.Selection selection = Connect.Application.ActiveExplorer().Selection;
            try
            {
                ObservableCollection<object> selectedOutlookItems = new ObservableCollection<object>();
                try
                {
                    // Conversation filing or an empty selection routes through
                    // GetSelectedMessages, and only its first key is used.
                    if (UserSettings.EnableFilingConversation || selection.Count == 0)
                    {
                        selectedOutlookItems = ((Dictionary<ObservableCollection<object>, bool>)Pellenex.ValvaRo.FilingUI.Utilities.GetSelectedMessages(selection)).Keys.FirstOrDefault();
                    }
                    else
                    {
                        foreach (object selectedItem in selection)
                        {
                            selectedOutlookItems.Add(selectedItem);
                        }
                    }

                    // The dialog receives the collected items and the active Outlook window.
                    Pellenex.ValvaRo.FilingUI.Utilities.ShowExplorerFilingDialog(selectedOutlookItems, Connect.Application.ActiveWindow());
                }
                finally
                {
                    // Dispose outlook item merged and duplicate removed item                   
                    foreach (object item in selectedOutlookItems)
                    {
                        // Items are released once the dialog returns or throws, and before the
                        // selection.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(item)) System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                    }
                }

            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(selection)) System.Runtime.InteropServices.Marshal.ReleaseComObject(selection);
            }
        }

        /// <summary>
        /// Launches file dialog when inspector is active
        /// </summary>
        private void ShowInspectorFilingDialog()
        {
            // The active inspector is owned here and released in the outer finally.
            Microsoft.Office.Interop.Outlook.Inspector inspector = Connect.Application.ActiveInspector();
            try
            {
                object selectedOutlookItem = inspector.CurrentItem;
                // Release the message object after processing
                try
                {
                    // The returned values carry both the after-filing option and the dialog
                    // outcome, and both are checked before the inspector is touched.
                    FilingDialogReturnValues filingDialogReturnValues = Pellenex.ValvaRo.FilingUI.Utilities.ShowInspectorFilingDialog(selectedOutlookItem, Connect.Application.ActiveWindow());

                    if (filingDialogReturnValues.AfterFilingOptionSelected != AfterFilingOption.DeleteOrMoveNotSelected)
                    {
                        // The window closes only when a delete-or-move option was chosen and
                        // FilingDialogResult is exactly true; any other result leaves it open, and
                        // olDiscard drops unsaved edits.
                        if (filingDialogReturnValues.FilingDialogResult == true)
                        {
                            inspector.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                        }
                    }
                }
                finally
                {
                    // The current item is released before its inspector, whatever the dialog did.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(selectedOutlookItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(selectedOutlookItem);
                }
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inspector)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inspector);
            }
        }

        private void OnCommentInlineButton()
        {
            object commentedConversation = null;
            try
            {
                // The inline reply in the reading pane is the item commented on, and it is
                // released in finally once the dialog call returns.
                commentedConversation = Connect.Application.ActiveExplorer().ActiveInlineResponse;
                UIHelper.LaunchCommentDialog(commentedConversation);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(commentedConversation)) System.Runtime.InteropServices.Marshal.ReleaseComObject(commentedConversation);
            }
        }

        private void OnReviewExplorerButton()
        {
            // The explorer selection is owned here and fully released in finally with
            // FinalReleaseComObject.
            Microsoft.Office.Interop.Outlook.Selection selection = Connect.Application.ActiveExplorer().Selection;
            // Two counters decide the closing message: items that were tagged, and mail items
            // skipped as vault shortcuts.
            int messageCountNotReviewable = 0, messageCountReviewable = 0;
            try
            {
                // Each element is tried as MailItem, then MeetingItem, then ReportItem; anything
                // else, such as an appointment, is neither tagged nor counted.
                foreach (object element in selection)
                {
                    Microsoft.Office.Interop.Outlook.MailItem mailItem = element as Microsoft.Office.Interop.Outlook.MailItem;
                    if (mailItem != null)
                    {
                        try
                        {
                            // Mail whose MessageClass equals "IPM.Note.EnterpriseVault.Shortcut",
                            // compared ordinally and ignoring case, is counted as not reviewable
                            // and left untagged.
                            bool isShortcut = mailItem.MessageClass.Equals("IPM.Note.EnterpriseVault.Shortcut", StringComparison.OrdinalIgnoreCase);
                            if (isShortcut == false)
                            {
                                FilingProcessor.SetReviewTag(mailItem);
                                messageCountReviewable++;
                            }
                            else
                                messageCountNotReviewable++;
                        }
                        finally
                        {
                            // FinalReleaseComObject drops every reference held by the runtime
                            // wrapper, not just one, as soon as the item is handled.
                            if (System.Runtime.InteropServices.Marshal.IsComObject(mailItem)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mailItem);
                            mailItem = null;
                        }
                        // continue skips the meeting and report casts once an element has been
                        // handled as mail.
                        continue;
                    }

                    // Meetings and reports get no shortcut check; each one found is tagged and
                    // counted as reviewable.
                    Microsoft.Office.Interop.Outlook.MeetingItem meetingItem = element as Microsoft.Office.Interop.Outlook.MeetingItem;
                    if (meetingItem != null)
                    {
                        try
                        {
                            FilingProcessor.SetReviewTag(meetingItem);
                            messageCountReviewable++;
                        }
                        finally
                        {
                            if (System.Runtime.InteropServices.Marshal.IsComObject(meetingItem)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(meetingItem);
                            meetingItem = null;
                        }
                        continue;
                    }

                    Microsoft.Office.Interop.Outlook.ReportItem reportItem = element as Microsoft.Office.Interop.Outlook.ReportItem;
                    if (reportItem != null)
                    {
                        try
                        {
                            FilingProcessor.SetReviewTag(reportItem);
                            messageCountReviewable++;
                        }
                        finally
                        {
                            if (System.Runtime.InteropServices.Marshal.IsComObject(reportItem)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(reportItem);
                            reportItem = null;
                        }
                        continue;
                    }
                }

                // With nothing tagged, the user sees only the unsupported-items warning; a
                // selection of only appointments, or only vault shortcuts, ends here.
                if (messageCountReviewable == 0)
                {
                    CustomMessageBox.Show("ValvaRo", Resource1.WarningOnReviewedUnsupportedItems, string.Empty);
                    return;
                }

                // Shown only after some items were tagged: three mails including one shortcut tag
                // two and then show this notice.
                if (messageCountNotReviewable > 0)
                {
                    CustomMessageBox.Show("ValvaRo", Resource1.SkippedEVItemsOnReviewed, string.Empty);
                }
            }
            finally
            {
                // Reached on the early return as well, so the selection is released on every path.
                if (System.Runtime.InteropServices.Marshal.IsComObject(selection)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(selection);
            }
        }

        private void OnCommentExplorerButton()
        {
            // The selection is owned here and released with ReleaseComObject in finally.
            Microsoft.Office.Interop.Outlook.Selection selection = Connect.Application.ActiveExplorer().Selection;

            try
            {
                // Exactly one selected item goes to the dialog as the live COM object; Outlook
                // collections are 1-based, so selection[1] is the first item.
                if (selection.Count == 1)
                {
                    UIHelper.LaunchCommentDialog(selection[1]);
                }
                else
                {
                    // Create list of the selected items
                    List<MailItemStub> mails = new List<MailItemStub>();
                    List<MeetingItemStub> meetings = new List<MeetingItemStub>();
                    List<ReportItemStub> reports = new List<ReportItemStub>();
                    // For zero or several items, each one is reduced to a stub of its EntryID and
                    // store entry ID and sorted by type. Items of other types are dropped, and an
                    // empty selection produces three empty lists.
                    foreach (var element in selection)
                    {
                        Microsoft.Office.Interop.Outlook.MailItem mailItem = element as Microsoft.Office.Interop.Outlook.MailItem;
                        if (mailItem != null)
                        {
                            mails.Add(new MailItemStub(mailItem.EntryID, Message.GetStoreEntryId(mailItem.PropertyAccessor)));
                        }
                        else
                        {
                            Microsoft.Office.Interop.Outlook.MeetingItem meetingItem = element as Microsoft.Office.Interop.Outlook.MeetingItem;
                            if (meetingItem != null)
                            {
                                meetings.Add(new MeetingItemStub(meetingItem.EntryID, Message.GetStoreEntryId(meetingItem.PropertyAccessor)));
                            }
                            else
                            {
                                Microsoft.Office.Interop.Outlook.ReportItem reportItem = element as Microsoft.Office.Interop.Outlook.ReportItem;
                                if (reportItem != null)
                                {
                                    reports.Add(new ReportItemStub(reportItem.EntryID, Message.GetStoreEntryId(reportItem.PropertyAccessor)));
                                }
                            }
                        }
                    }
                    // This overload receives the three stub lists rather than COM objects.
                    UIHelper.LaunchCommentDialog(mails, meetings, reports);
                }
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(selection)) System.Runtime.InteropServices.Marshal.ReleaseComObject(selection);
            }
        }

        private void OnCommentInspectorButton()
        {
            Microsoft.Office.Interop.Outlook.Inspector inspector = Connect.Application.ActiveInspector();
            object commentedMessage = null;

            try
            {
                // CurrentItem is read inside try so that the finally block covers it.
                commentedMessage = inspector.CurrentItem;
                UIHelper.LaunchCommentDialog(commentedMessage);
            }
            finally
            {
                // Released in reverse order of acquisition: first the item, then its inspector.
                if (System.Runtime.InteropServices.Marshal.IsComObject(commentedMessage)) System.Runtime.InteropServices.Marshal.ReleaseComObject(commentedMessage);
                if (System.Runtime.InteropServices.Marshal.IsComObject(inspector)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inspector);
            }
        }

        private void OnReviewInspectorButton()
        {
            Microsoft.Office.Interop.Outlook.Inspector inspector = Connect.Application.ActiveInspector();
            try
            {
                // CurrentItem is read again for each type test, in the order mail, meeting,
                // report; the first match is tagged and the method returns.
                Microsoft.Office.Interop.Outlook.MailItem message = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                if (message != null)
                {
                    try
                    {
                        FilingProcessor.SetReviewTag(message);
                    }
                    finally
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(message)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(message);
                    }
                    // The return still runs the outer finally, so the inspector is released on
                    // every path.
                    return;
                }

                Microsoft.Office.Interop.Outlook.MeetingItem meetingItem = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MeetingItem;
                if (meetingItem != null)
                {
                    try
                    {
                        FilingProcessor.SetReviewTag(meetingItem);
                    }
                    finally
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(meetingItem)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(meetingItem);
                    }
                    return;
                }

                // Any other item type, such as an appointment, falls through without tagging or
                // any message.
                Microsoft.Office.Interop.Outlook.ReportItem reportItem = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.ReportItem;
                if (reportItem != null)
                {
                    try
                    {
                        FilingProcessor.SetReviewTag(reportItem);
                    }
                    finally
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(reportItem)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(reportItem);
                    }
                    return;
                }
            }
            finally
            {
                // The inspector is fully released with FinalReleaseComObject, whereas the
                // inspector comment handler uses ReleaseComObject.
                if (System.Runtime.InteropServices.Marshal.IsComObject(inspector)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(inspector);
            }
        }
        #endregion
    }
}
