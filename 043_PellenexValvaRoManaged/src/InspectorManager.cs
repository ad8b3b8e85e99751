using Cyredor.DmLib.Clr;
using Extensibility;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.FilingUI;
using Pellenex.ValvaRo.FilingUI.Model;
using OutlookMethods = Pellenex.ValvaRo.FilingUI.OutlookMethods;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// Class to manage inspector windows.
    /// </summary>
    internal class InspectorManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// Outlook inspectors collection.
        /// </summary>
        Microsoft.Office.Interop.Outlook.Inspectors inspectors;

        /// <summary>
        /// Flag to disable any operation once disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Maintains the list of InspectorEx objects which will be returned after the new inspector event is triggered
        /// </summary>
        private List<InspectorEx> openedInspectorExs;

        /// <summary>
        /// EntryIds of Enterprise Vault messages
        /// In Compose mode uses parent entry Id and store entry Id
        /// In Response mode uses top item entry id and top item store entry id.
        /// </summary>
        private List<string> enterpriseVaultentryIds;

        /// <summary>
        ///  Entry id of the store corresponding to current Enterprise Vault message.
        /// In Response mode uses top item entry id and top item store entry id.
        /// </summary>
        private List<string> enterpriseVaultStoreEntryIds;

        #endregion Fields

        /// <summary>
        /// Follows the inspector windows Outlook opens.
        /// </summary>
        /// <param name="application">The Outlook application.</param>
        public InspectorManager(Microsoft.Office.Interop.Outlook.Application application)
        {
            this.openedInspectorExs = new List<InspectorEx>();
            this.enterpriseVaultentryIds = new List<string>();
            this.enterpriseVaultStoreEntryIds = new List<string>();
            this.inspectors = application.Inspectors;
            this.inspectors.NewInspector += this.OnNewInspector;
        }

        /// <summary>
        /// To dispose the object by the owner.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"> To specify whether it is called from Dispose or finally. </param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.inspectors != null)
                {
                    this.inspectors.NewInspector -= this.OnNewInspector;
                    // Releasing the inspectors collection drops this object's COM reference to it.
                    if (Marshal.IsComObject(this.inspectors)) Marshal.ReleaseComObject(this.inspectors);
                }

                this.openedInspectorExs.Clear();
                // The two vault lists are parallel: index i in one always pairs with index i in
                // the other, so they are added, removed and cleared together.
                this.enterpriseVaultentryIds.Clear();
                this.enterpriseVaultStoreEntryIds.Clear();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Inspector new event.
        /// </summary>
        /// <param name="inspector">New inspector reference.</param>
        private void OnNewInspector(Inspector inspector)
        {
            // While the add-in is disabled, new windows are ignored entirely, so no vault ids are
            // recorded and no subjects are changed.
            if (!Connect.IsEnabled)
            {
                ManagedAddInLogger.Instance.Log("Addin is disabled. Ignoring the new inspector event", string.Empty, ReportLevelType.ReportLevelDebug);
                return;
            }

            ManagedAddInLogger.Instance.Log("New inspector event raised - started", string.Empty, ReportLevelType.ReportLevelDebug);
            try
            {
                dynamic item = inspector.CurrentItem;
                if (item != null)
                {
                    try
                    {
                        if (item is MeetingItem || item is MailItem)
                        {
                            if (!string.IsNullOrEmpty(item.EntryId)
                                && item.Sent
                                && !item.MessageClass.Equals("IPM.Note.EnterpriseVault.Shortcut", StringComparison.OrdinalIgnoreCase)
                                && !item.MessageClass.Equals("IPM.Note.MimeCastStub", StringComparison.OrdinalIgnoreCase)
                                && !MessagesProcessor.IsDownloadedVaultItem(item)
                                && !FilingHelper.CheckIfDownloadedMCItem(item)
                                && Utilities.IsItemFromAllowedMailBox(item))
                            {
                                // Only sent, non-stub messages from an allowed mailbox are wrapped
                                // for filing; vault shortcuts and downloaded vault or Mimecast
                                // items are excluded above.
                                InspectorEx inspectorEx = new InspectorEx(inspector);
                                inspectorEx.CloseInspectorExEvent += new InspectorEx.CloseInspectorEx(InspectorEx_CloseInspectorExEvent);
                                // The wrapper stays in this list until its close event fires,
                                // which keeps it referenced while the window is open.
                                this.openedInspectorExs.Add(inspectorEx);
                            }
                        }

                        // Reply scenario
                        if (item.MessageClass.Equals("IPM.Note.EnterpriseVault.Shortcut", StringComparison.OrdinalIgnoreCase))
                        {
                            // A shortcut's entry id and store entry id are remembered so that the
                            // downloaded copy opened afterwards can be linked back to it.
                            dynamic storeEntryId = OutlookMethods.Message.GetStoreEntryId(item.PropertyAccessor);
                            this.enterpriseVaultentryIds.Add(item.EntryId);
                            this.enterpriseVaultStoreEntryIds.Add(storeEntryId);
                        }
                        else if (MessagesProcessor.IsDownloadedVaultItem(item))
                        {
                            // In response case the vault item identified with out the message class etc..
                            for (int i = 0; i < this.enterpriseVaultentryIds.Count; i++)
                            {
                                MailItem vaultItem = Utilities.GetItemByEntryId(this.enterpriseVaultentryIds[i], this.enterpriseVaultStoreEntryIds[i]) as MailItem;
                                if (vaultItem != null)
                                {
                                    try
                                    {
                                        if (string.Equals(MMUtils.StripSubjectTags(vaultItem.Subject), MMUtils.StripSubjectTags(item.Subject), StringComparison.OrdinalIgnoreCase)
                                            && vaultItem.SentOn.Equals(item.SentOn)
                                            && vaultItem.ReceivedTime.Equals(item.ReceivedTime))
                                        {
                                            // The parent ids are written as custom headers on the
                                            // downloaded item so that a reply can be tied to the
                                            // original shortcut.
                                            OutlookMethods.Message.SetCustomHeader(item.PropertyAccessor, "mmparentitementryid", this.enterpriseVaultentryIds[i]);
                                            OutlookMethods.Message.SetCustomHeader(item.PropertyAccessor, "mmparentitemstoreentryid", this.enterpriseVaultStoreEntryIds[i]);

                                            // The matched pair is removed from both lists at the
                                            // same index before breaking, so a later copy cannot
                                            // match the same shortcut again. Breaking also avoids
                                            // continuing the loop over a list that has just
                                            // shrunk.
                                            this.enterpriseVaultentryIds.RemoveAt(i);
                                            this.enterpriseVaultStoreEntryIds.RemoveAt(i);
                                            break;
                                        }
                                    }
                                    finally
                                    {
                                        // Each looked-up vault item is released whether or not it
                                        // matched, so no COM reference stays open per loop pass.
                                        Marshal.ReleaseComObject(vaultItem);
                                    }
                                }
                            }
                        }

                        // Only unsent mail, the compose and reply windows, has its subject cleaned
                        // and the attachment check prepared.
                        if (item is MailItem && !item.Sent)
                        {
                            // Set the message subject in local variable to avoid COM exceptions later.
                            string mailSubject = item.Subject;
                            if (!string.IsNullOrEmpty(mailSubject))
                            {
                                // This removes a "[Pending]RE: " or "[Pending]FW: " prefix in any
                                // case. For example, "[pending]re: Budget" becomes "Budget".
                                Regex rgx = new Regex(@"\[Pending\]RE: |\[Pending\]FW: ", RegexOptions.IgnoreCase);
                                mailSubject = rgx.Replace(mailSubject, string.Empty);
                                string strippedMailSubject = MMUtils.StripSubjectTags(mailSubject);
                                // Stripping out the tags as only return email trigger is should be fired based on subject as user can modify the object model subject with tags some times
                                if (item.Subject.Trim() != strippedMailSubject)
                                {
                                    item.Subject = strippedMailSubject;
                                }
                            }

                            if (UIActions.IsMissingAttachmentCheckNeeded())
                            {
                                AttachmentCheckHelper.InitialSetup(item);
                            }
                        }
                    }
                    catch (System.Exception err)
                    {
                        // Any failure while handling one item is logged and swallowed so that
                        // opening the window is not interrupted.
                        ManagedAddInLogger.Instance.Log("Unhandled exception occurred in adding filing on inspector close event.", err, ReportLevelType.ReportLevelError);
                    }
                    finally
                    {
                        // The current item is released even when processing throws.
                        if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                    }
                }
            }
            finally
            {
                ManagedAddInLogger.Instance.Log("New inspector event raised - finished", string.Empty, ReportLevelType.ReportLevelDebug);
            }
        }

        /// <summary>
        /// Close inspectorEx event which will remove the inspector from the list and disposed to be removed from memory
        /// </summary>
        /// <param name="inspector"> The inspector referenece that has to be closed </param>
        private void InspectorEx_CloseInspectorExEvent(Inspector inspector)
        {
            ManagedAddInLogger.Instance.Log("InspectorEx close event raised - started", string.Empty, ReportLevelType.ReportLevelDebug);
            try
            {
                // Inspectors are matched by reference; only the first matching wrapper is disposed
                // and removed.
                for (int i = 0; i < this.openedInspectorExs.Count; i++)
                {
                    if (inspector == this.openedInspectorExs[i].InspectorItem)
                    {
                        ManagedAddInLogger.Instance.Log("Removing active inspector", string.Empty, ReportLevelType.ReportLevelDebug);
                        this.openedInspectorExs[i].Dispose();
                        this.openedInspectorExs.Remove(this.openedInspectorExs[i]);
                        break;
                    }
                }
            }
            finally
            {
                ManagedAddInLogger.Instance.Log("InspectorEx close event raised - finished", string.Empty, ReportLevelType.ReportLevelDebug);
            }
        }
    }
}
