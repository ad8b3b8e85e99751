/*
 * Follows every Outlook explorer window so that, when the selection moves off a single item, that
 * item can be offered for filing. The constructor subscribes to existing explorers, and new ones
 * are subscribed as they open; each explorer's Close handler removes its own subscriptions.
 * OnSelectionChange keeps the previously selected single item in storedItems, prompts for it when
 * a different item or nothing becomes selected, then stores the new selection. While an item is
 * stored, its Reply event tags the reply with a header naming it. currentExplorer tracks
 * activation and is read by the selection and preview pane checks.
 */
using Cyredor.DmLib.Clr;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.FilingUI.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using ExplorerCollection = Microsoft.Office.Interop.Outlook.Explorers;
using ExplorerWindow = Microsoft.Office.Interop.Outlook.Explorer;
using MessageClass = Pellenex.ValvaRo.FilingUI.OutlookMethods.Message;

namespace Pellenex.ValvaRo.Managed
{
    internal partial class ExplorerManager : IDisposable
    {
        private ExplorerCollection explorers;

        private Microsoft.Office.Interop.Outlook.Application application;
        private ExplorerWindow currentExplorer;

        private List<ExplorerWindow> explorersList;

        private bool disposed;

        /// <summary>
        /// Only StoreSelectedItem adds to this list, and it clears the list first, so it holds zero
        /// or one item; index 0 is read only after Count is known to be 1 or inside that item's own
        /// Reply handler.
        /// </summary>
        private List<dynamic> storedItems; // -  use this to omit the double prompting: when a mail item is newly opened from the list after deleting, moving or ignoring 

        /// <summary>
        /// Read once at construction, so a later change to the user setting is not seen by this
        /// instance.
        /// </summary>
        private bool filingPromptOnExplorerSelectionChange;

        public ExplorerManager(Microsoft.Office.Interop.Outlook.Application application)
        {
            this.application = application;
            this.explorersList = new List<ExplorerWindow>();
            this.storedItems = new List<dynamic>();
            this.filingPromptOnExplorerSelectionChange = IsFilingPromptOnExplorerSelectionChange();
            this.explorers = application.Explorers;
            this.explorers.NewExplorer += Explorers_NewExplorer;
            // Explorers already open are subscribed here; later ones arrive through
            // Explorers_NewExplorer.
            foreach (ExplorerWindow explorer in this.explorers)
            {
                SubscribeToEvents(explorer);
            }
            this.currentExplorer = application.ActiveExplorer();
        }

        /// <summary>
        /// Follows the explorer until it closes: which one is active, its selection and its inline
        /// responses.
        /// </summary>
        private void SubscribeToEvents(ExplorerWindow explorer)
        {
            explorersList.Add(explorer);
            ((ExplorerEvents_10_Event)explorer).Activate += Explorer_Activate;
            explorer.SelectionChange += OnSelectionChange;
            explorer.InlineResponse += Explorer_InlineResponse;
            // Declared as null first so the lambda can refer to itself and detach its own Close
            // subscription.
            ExplorerEvents_10_CloseEventHandler close = null;
            close = () =>
            {
                ((ExplorerEvents_10_Event)explorer).Activate -= Explorer_Activate;
                explorer.SelectionChange -= OnSelectionChange;
                explorer.InlineResponse -= Explorer_InlineResponse;
                ((ExplorerEvents_10_Event)explorer).Close -= close;
                explorersList.Remove(explorer);
                // Closing the followed explorer drops the stored item, because its selection no
                // longer applies, and switches to whichever explorer Outlook now reports as
                // active.
                if (currentExplorer == explorer)
                {
                    ClearStoredList();
                    currentExplorer = application.ActiveExplorer();
                }
            };
            ((ExplorerEvents_10_Event)explorer).Close += close;
        }

        /// <summary>
        /// Remembers the single selected item, whose replies are tagged with it and which is
        /// offered for filing once the selection moves away from it.
        /// </summary>
        private void StoreSelectedItem()
        {
            // Clearing first also detaches Reply from the previous item, so only the currently
            // stored item's replies get tagged.
            ClearStoredList();
            Selection selection = this.currentExplorer.Selection;
            if (selection.Count == 1)
            {
                // Selection is indexed from 1.
                dynamic item = selection[1];
                // Items that don't expose item events are still stored, so they can be prompted
                // for, but their replies are not tagged.
                var itemEvents = item as ItemEvents_10_Event;
                if (itemEvents != null)
                {
                    itemEvents.Reply += Item_Reply;
                }
                storedItems.Add(item);
            }
        }

        private void ClearStoredList()
        {
            foreach (object item in storedItems)
            {
                var itemEvents = item as ItemEvents_10_Event;
                if (itemEvents != null)
                {
                    itemEvents.Reply -= Item_Reply;
                }
            }
            storedItems.Clear();
        }

        public void Dispose()
        {
            // Call the protected Dispose method with true to indicate explicit disposal
            Dispose(true);

            // Use SupressFinalize in case a subclass  
            // of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the NewExplorer subscription and the collection's COM reference are released here;
        /// the false path just marks the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose of managed resources
                    if (explorers != null)
                    {
                        explorers.NewExplorer -= Explorers_NewExplorer;
                        if (Marshal.IsComObject(explorers)) Marshal.ReleaseComObject(explorers);
                    }
                    explorersList.Clear();
                }
                disposed = true;
            }
        }

        private void OnSelectionChange()
        {
            if (!Connect.IsEnabled)
            {
                ManagedAddInLogger.Instance.Log("Addin is disabled. Ignoring the explorer selection change event", String.Empty, ReportLevelType.Brief);
                return;
            }
            dynamic tempItem = null;

            Selection selection = null;

            try
            {
                selection = this.currentExplorer.Selection;

                // Zero or several items selected. Zero after a stored item, for example when it
                // was deleted or moved out of the list, prompts for it. A multi-selection never
                // prompts. Both cases end with nothing stored.
                if (selection.Count != 1)
                {
                    if (storedItems.Count == 1 && selection.Count == 0 && filingPromptOnExplorerSelectionChange && IsPreviewPaneOn() && FilingUI.Utilities.CheckIfSuitableToFile(storedItems[0]) && FilingUI.Utilities.IsItemFromAllowedMailBox(storedItems[0]))
                    {
                        FilingUI.Utilities.ShowExplorerFilingDialog(new ObservableCollection<object>() { storedItems[0] }, Connect.Application.ActiveWindow());
                    }
                    ClearStoredList();
                    return;
                }

                // With nothing stored yet, the new single selection is just remembered and nothing
                // is prompted.
                if (storedItems.Count != 1)
                {
                    StoreSelectedItem();
                    return;
                }

                tempItem = selection[1];

                // The same mail or meeting item reselected, matched by EntryID ignoring case,
                // keeps it stored without prompting; for other item types this check is skipped,
                // so they count as a different item.
                if ((tempItem is MailItem || tempItem is MeetingItem)
                    && string.Compare(tempItem.EntryID, storedItems[0].EntryID, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
                
                // Example: A is stored and the user clicks B. A is offered for filing only if the
                // setting is on, the preview pane is visible, and A is suitable and from an
                // allowed mailbox. Then B replaces A.
                if (filingPromptOnExplorerSelectionChange && IsPreviewPaneOn() && FilingUI.Utilities.CheckIfSuitableToFile(storedItems[0]) && FilingUI.Utilities.IsItemFromAllowedMailBox(storedItems[0]))
                {
                    FilingUI.Utilities.ShowExplorerFilingDialog(new ObservableCollection<object>() { storedItems[0] }, Connect.Application.ActiveWindow());
                }

                StoreSelectedItem();

            }
            catch (COMException comex)
            {
                int memberNotFoundErrorCode = int.Parse("8004010A", NumberStyles.HexNumber);
                int noLongerExistErrorCode = int.Parse("8004010F", NumberStyles.HexNumber);

                // These two codes are logged briefly as a moved or deleted item; any other COM
                // error is logged at Minimal level. In both cases the stored item is dropped.
                if (comex.ErrorCode == memberNotFoundErrorCode || comex.ErrorCode == noLongerExistErrorCode)
                {
                    ManagedAddInLogger.Instance.Log("Item is moved or deleted. Skipping showing filing prompt", String.Empty, ReportLevelType.Brief);
                }
                else
                {
                    ManagedAddInLogger.Instance.Log(comex.Message, comex, ReportLevelType.Minimal);
                }
                ClearStoredList();
            }
            catch (System.Exception generalExceptionObj)
            {
                ManagedAddInLogger.Instance.Log("Unexpected error from Explorer selection", generalExceptionObj, ReportLevelType.Minimal);
                ClearStoredList();
            }
            finally
            {
                // Releases only the references taken in this call; the stored item came from a
                // separate indexer call in StoreSelectedItem and stays alive.
                if (tempItem != null && Marshal.IsComObject(tempItem))
                {
                    Marshal.ReleaseComObject(tempItem);
                }
                if (selection != null && Marshal.IsComObject(selection))
                {
                    Marshal.ReleaseComObject(selection);
                }
            }
        }

        private void Explorer_Activate()
        {
            // Re-reads the active explorer instead of using the raised one, so currentExplorer
            // follows whichever window Outlook reports as active.
            currentExplorer = application.ActiveExplorer();
        }

        private void Explorers_NewExplorer(ExplorerWindow explorer)
        {
            ManagedAddInLogger.Instance.Log("Opening new explorer and subscribing to events", String.Empty, ReportLevelType.Brief);
            SubscribeToEvents(explorer);
        }

        /// <summary>
        /// Cleans up the subject of an inline reply or forward, starts the attachment check for
        /// unsent mail, then drops the stored item so the next selection change stores afresh
        /// instead of prompting.
        /// </summary>
        private void Explorer_InlineResponse(object item)
        {
            if (!Connect.IsEnabled)
            {
                ManagedAddInLogger.Instance.Log("Addin is disabled. Ignoring the explorer inline response event", String.Empty, ReportLevelType.Brief);
                return;
            }
            ManagedAddInLogger.Instance.Log("Explorer Inline response event raised", String.Empty, ReportLevelType.Brief);
            var newMailItem = item as MailItem;
            if (newMailItem != null)
            {
                string subject = newMailItem.Subject;

                if (!string.IsNullOrEmpty(subject))
                {
                    //remove [Pending] and re forwards from subject
                    var rp = new Regex(@"\[Pending\]RE: |\[Pending\]FW: ", RegexOptions.IgnoreCase);
                    // Removes "[Pending]RE: " or "[Pending]FW: " anywhere in the subject, ignoring
                    // case; for example "[Pending]RE: Budget" becomes "Budget" before
                    // StripSubjectTags runs.
                    subject = rp.Replace(subject, String.Empty);
                    string newSubject = MMUtils.StripSubjectTags(subject);
                    // Compared against the trimmed original, so the subject is written back only
                    // when cleaning changed more than surrounding whitespace.
                    if (newMailItem.Subject.Trim() != newSubject)
                    {
                        newMailItem.Subject = newSubject;
                    }
                }
                if (!newMailItem.Sent && UIActions.IsMissingAttachmentCheckNeeded())
                    AttachmentCheckHelper.InitialSetup(newMailItem);
            }
            ClearStoredList();
        }

        /// <summary>
        /// Tags a reply to the stored item with the mmRepliedToItem header, whose value is the
        /// stored item's EntryID and store entry ID joined by "|". Any error is logged, and the
        /// finish message is logged either way.
        /// </summary>
        private void Item_Reply(object Response, ref bool Cancel)
        {
            if (!Connect.IsEnabled)
            {
                ManagedAddInLogger.Instance.Log("Addin is disabled. Ignoring the item reply event", String.Empty, ReportLevelType.Brief);
                return;
            }
            ManagedAddInLogger.Instance.Log("Item reply event raised", String.Empty, ReportLevelType.Brief);
            
            try
            {
                dynamic item = Response;
                if (item is MailItem || Response is MeetingItem)
                {
                    // Reply is attached only to the item in storedItems and detached when the list
                    // is cleared, so the replied item is the one at index 0.
                    var mailItem = storedItems[0];
                    if (item != null)
                    {
                        string repliedHeader = MessageClass.GetCustomHeader(item.PropertyAccessor, "mmRepliedToItem", false);
                        // An existing header is left as it is, so a reply already tagged keeps its
                        // first value.
                        if (string.IsNullOrEmpty(repliedHeader))
                        {
                            // to create the unique string and save the info as a custom header in the mail item
                            string storeEntryId = MessageClass.GetStoreEntryId(mailItem.PropertyAccessor);
                            string mailEntryId = mailItem.EntryID;
                            // For example, EntryID "E1" in store "S1" gives "E1|S1".
                            string uniqueString = string.Concat(mailEntryId, "|", storeEntryId);
                            bool repliedAdded = MessageClass.SetCustomHeader(item.PropertyAccessor, "mmRepliedToItem", uniqueString);
                            ManagedAddInLogger.Instance.Log($"Adding mmRepliedToItem custom header{(repliedAdded ? "succeeded" : "failed")}", uniqueString, ReportLevelType.Brief);
                        }
                    }
                }
            }
            catch (System.Exception generalExceptionObj)
            {
                ManagedAddInLogger.Instance.Log("Unexpected error in reply event", generalExceptionObj, ReportLevelType.Minimal);
            }
            finally
            {
                ManagedAddInLogger.Instance.Log("Item reply event raised - finished", String.Empty, ReportLevelType.Brief);
            }
        }
        
        private bool IsFilingPromptOnExplorerSelectionChange()
        {
            return Common.Registry.UserSettings.FilingPromptOnExplorerSelectionChange;
        }
        private bool IsPreviewPaneOn()
        {
            // The prompts in OnSelectionChange are shown only while the preview (reading) pane of
            // the followed explorer is visible.
            return currentExplorer.IsPaneVisible(OlPane.olPreview);
        }
    }
}
