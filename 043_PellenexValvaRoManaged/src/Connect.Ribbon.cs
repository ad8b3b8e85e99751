using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Threading;
using Common.Menu;
using Common.Registry;
using Microsoft.Office.Core;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.FilingUI.Model;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// The ribbon callbacks Outlook calls by the names in the ribbon XML, and the managers that
    /// follow Outlook's windows.
    /// </summary>
    public partial class Connect
    {
        /// <summary>
        /// Help and update controls, which work whether or not the ValvaRo module answers.
        /// </summary>
        private static readonly HashSet<string> AlwaysExecutedControls = new HashSet<string>
        {
            "QuickGuide", "OnLineTutorials", "OnlineHelp", "MMHomePage", "ContactPellenex", "PrivacyPolicy", "ManageKeys", "CheckForUpdates"
        };

        /// <summary>
        /// The icon for each image name the ribbon XML and the dynamic menus use.
        /// </summary>
        private static readonly Dictionary<string, Func<Icon>> Images = new Dictionary<string, Func<Icon>>
        {
            ["OnFileAdvanced"] = () => Resource1.FileEmail48,
            ["OnFilewithOptions"] = () => Resource1.Options24,
            ["OnFileAllInFolder"] = () => Resource1.FileAllInFolder24,
            ["OnSearch"] = () => Resource1.Search48,
            ["OnSearchSmall"] = () => Resource1.Search24,
            ["OnSearchEmailSubject"] = () => Resource1.Subject24,
            ["OnSenderChosenLocation"] = () => Resource1.SenderChosen24,
            ["OnRecentlyUsedLocation"] = () => Resource1.RecentlyUsed24,
            ["OnRating1"] = () => Resource1.Rating1_32,
            ["OnRating2"] = () => Resource1.Rating2_32,
            ["OnRating3"] = () => Resource1.Rating3_32,
            ["OnRating4"] = () => Resource1.Rating4_32,
            ["OnRating5"] = () => Resource1.Rating5_32,
            ["OnComment"] = () => Resource1.Comment48,
            ["OnReview"] = () => Resource1.Review48,
            ["OnTools"] = () => Resource1.Tools24,
            ["OnHelp"] = () => Resource1.Help24,
            ["OnPreferences"] = () => Resource1.Preferences24,
            ["OnCollections"] = () => Resource1.Collections24,
            ["OnBackupAndRestore"] = () => Resource1.BackupAndRestore24,
            ["OnSnapnSend"] = () => Resource1.SnapnSend24,
            ["OnFilingStatus"] = () => Resource1.StatusFiled48,
            ["OnSearchStatus"] = () => Resource1.Search24,
            ["OnAboutValvaRo"] = () => Resource1.ValvaRoLogo24,
        };

        private ExplorerManager explorerManager;

        private InspectorManager inspectorManager;

        private ToolbarManager toolbarManager;

        private ContextMenuManager contextMenuManager;

        private DashboardMessageWindow dashboardMessageWindow;

        partial void StartManagers()
        {
            this.explorerManager = new ExplorerManager(Application);
            this.inspectorManager = new InspectorManager(Application);

            // Outlook 2007 has no explorer ribbon: its explorers get the toolbar and the folder
            // context menu instead.
            if (OutlookVersion < 14)
            {
                this.toolbarManager = new ToolbarManager(Application, Dispatcher.CurrentDispatcher);
                this.contextMenuManager = new ContextMenuManager(Application);
            }

            try
            {
                this.dashboardMessageWindow = new DashboardMessageWindow();
            }
            catch (EntryPointNotFoundException)
            {
                // No window messages where user32 is absent (Mono): nothing can ask for the dashboard.
            }
        }

        partial void StopManagers()
        {
            if (this.explorerManager != null)
            {
                this.explorerManager.Dispose();
                this.explorerManager = null;
            }

            if (this.inspectorManager != null)
            {
                this.inspectorManager.Dispose();
                this.inspectorManager = null;
            }

            if (this.dashboardMessageWindow != null)
            {
                this.dashboardMessageWindow.Dispose();
                this.dashboardMessageWindow = null;
            }

            this.toolbarManager = null;
            this.contextMenuManager = null;
        }

        partial void AddContextualTabs(ref string ribbonXml)
        {
            ribbonXml = RibbonxmlHelper.BuildContextualTabMenuXML(ribbonXml);
        }

        public stdole.IPictureDisp OnLoadImage(string imageName)
        {
            Func<Icon> image;
            Icon icon = Images.TryGetValue(imageName, out image) ? image() : null;
            return icon == null ? null : PictureConverter.IconToPictureDisp(icon);
        }

        /// <summary>
        /// The ribbon's buttons and the quick-file menu entries; the quick-file entries carry the
        /// location in their tag.
        /// </summary>
        public void OnRibbonControlAction(IRibbonControl control)
        {
            try
            {
                if (AlwaysExecutedControls.Contains(control.Id))
                {
                    UIActions.AlwaysExecuteAction(control.Id);
                }
                else if (!IsActive())
                {
                    UIHelper.ShowStartupProblemMessage();
                }
                else if (control.Id.StartsWith("MMDynamicEXPLOR", StringComparison.Ordinal))
                {
                    UIActions.OnQuickFileExplorerEmails(control.Tag);
                }
                else if (control.Id.StartsWith("MMDynamicINSPEC", StringComparison.Ordinal))
                {
                    UIActions.OnQuickFileInspectorEmail(control.Tag);
                }
                else if (control.Id.StartsWith("SearchButton", StringComparison.Ordinal))
                {
                    new UIActions().ControlCommonAction("SearchButton");
                }
                else
                {
                    new UIActions().ControlCommonAction(control.Id);
                }
            }
            catch (Exception ex)
            {
                ManagedAddInLogger.Instance.Log(Resource1.ExceptionInActionEvent + " (" + control.Id + ")", ex, ReportLevelType.Error);
            }
        }

        public bool OnCommonEnabled(IRibbonControl control)
        {
            return IsActive();
        }

        /// <summary>
        /// The plain "File Email" buttons open the filing dialog; they show instead of the quick-file
        /// menus when the settings ask for the dialog with its options every time.
        /// </summary>
        public bool OnCommonVisible(IRibbonControl control)
        {
            bool dialogButton = control.Id.StartsWith("FileEmails", StringComparison.Ordinal);
            return dialogButton == UIActions.IsQuickFileMenuTobeShown();
        }

        public string OnGetDynamicContentExplorer(IRibbonControl control)
        {
            ObservableCollection<object> selected = SelectedItems();
            return QuickFileHelper.GetDynamicMenuXml(selected, RibbonMode.Explorer, selected.Count > 0);
        }

        public string OnGetDynamicContentInspector(IRibbonControl control)
        {
            var current = new ObservableCollection<object> { Application.ActiveInspector().CurrentItem };
            return QuickFileHelper.GetDynamicMenuXml(current, RibbonMode.Inspector, true);
        }

        public string OnGetSearchContentExplorer(IRibbonControl control)
        {
            return QuickFileHelper.GetSearchDynamicMenuXml(SelectedItems(), RibbonMode.Explorer);
        }

        public string OnGetSearchContentInspector(IRibbonControl control)
        {
            return RibbonxmlHelper.BuildQuickSearchXml(Application.ActiveInspector().CurrentItem, RibbonMode.Inspector, 1);
        }

        public bool OnSearchDropDownEnabled(IRibbonControl control)
        {
            return IsActive() && UIActions.GetEnableSearchRegistryValue();
        }

        public void OnSearchButtonAction(IRibbonControl control)
        {
            if (IsActive())
            {
                new UIActions().ControlCommonAction("SearchButton");
            }
            else
            {
                UIHelper.ShowStartupProblemMessage();
            }
        }

        /// <summary>
        /// The quick-search entries carry their search terms in their tag.
        /// </summary>
        public void OnQuickSearchButtonAction(IRibbonControl control)
        {
            if (IsActive())
            {
                Invoke.Search(control.Tag);
            }
            else
            {
                UIHelper.ShowStartupProblemMessage();
            }
        }

        public void OnMmWebSearchButtonAction(IRibbonControl control)
        {
            Invoke.Search(true);
        }

        public void OnMmClassicSearchButtonAction(IRibbonControl control)
        {
            Invoke.Search(false);
        }

        public string OnSearchButtonGetLabel(IRibbonControl control)
        {
            return control.Id == "MmWebSearchButton" ? "Web Search" : "Classic Search";
        }

        public bool OnSearchButtonEnabled(IRibbonControl control)
        {
            return OnSearchDropDownEnabled(control);
        }

        public bool OnSearchButtonVisible(IRibbonControl control)
        {
            return control.Id != "MmWebSearchButton" || UserSettings.EnableWebSearch;
        }

        /// <summary>
        /// The folder context menu: files every item of the folder.
        /// </summary>
        public void OnFileFolderAction(IRibbonControl control)
        {
            EventsProcessor.ShowBatchFiler((Microsoft.Office.Interop.Outlook.Folder)control.Context);
        }

        /// <summary>
        /// The data-file context menu: files the items of the archive file behind the store.
        /// </summary>
        public void OnFilePstAction(IRibbonControl control)
        {
            var folder = (Microsoft.Office.Interop.Outlook.Folder)control.Context;
            EventsProcessor.ShowPstFiler(folder.Store.FilePath);
        }

        public bool OnPstFilerVisible(IRibbonControl control)
        {
            return UserSettings.EnablePstFiler;
        }

        /// <summary>
        /// The contact card's menu: searches the filed e-mails from that person.
        /// </summary>
        public void OnContactCardSearchAction(IRibbonControl control)
        {
            bool isEmailAddress = false;
            string searchTerm = UIActions.GetSearchTermFromContactCard((IMsoContactCard)control.Context, ref isEmailAddress);
            if (!string.IsNullOrEmpty(searchTerm))
            {
                Invoke.Search(isEmailAddress ? "SenderEmailAddress:" + searchTerm : "From:\\\"" + searchTerm + "\\\"");
            }
        }

        /// <summary>
        /// The items selected in the active explorer.
        /// </summary>
        private static ObservableCollection<object> SelectedItems()
        {
            var items = new ObservableCollection<object>();
            Microsoft.Office.Interop.Outlook.Selection selection = Application.ActiveExplorer().Selection;
            foreach (object item in selection)
            {
                items.Add(item);
            }
            return items;
        }
    }
}
