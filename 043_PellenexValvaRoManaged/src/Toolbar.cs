/*
 * Builds a temporary ValvaRo command bar on one Outlook explorer, fills it with buttons and nested
 * popups, and routes their clicks to UI actions. The constructor checks its arguments, gives the
 * instance a unique tag suffix, then runs InsertToolbar through the cached Outlook dispatcher.
 * InsertToolbar creates the bar, adds the controls and restores the bar's placement from the
 * current user's registry. Each button's Tag is its action name plus that suffix, and the two
 * click handlers strip the suffix before passing the name on: one only while the add-in is active,
 * the other always. SaveToolbarPosition writes the placement back to the same key, and
 * ToolbarManager calls it when the explorer closes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.FilingUI.IO;
using Pellenex.ValvaRo.FilingUI.Model;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// The amanaged outlook add-in button class
    /// </summary>
    internal partial class Toolbar
    {
        #region "Private Members"

        /// <summary>
        /// tag extension
        /// </summary>
        private string tagExtension;

        /// <summary>
        /// explorer object
        /// </summary>
        private Explorer explorer;

        /// <summary>
        /// cached outlook dispatcher
        /// </summary>
        private Dispatcher cachedOutlookDispatcher;

        /// <summary>
        /// outlook gateway
        /// </summary>
        private static object buttonHookGateway = new object();

        // buttons
        /// <summary>
        /// file email button
        /// </summary>
        private CommandBarButton fileEmailButton;

        /// <summary>
        /// search button
        /// </summary>
        private CommandBarButton searchButton;

        /// <summary>
        /// label popup
        /// </summary>
        private CommandBarPopup labelPopup;

        /// <summary>
        /// review explorer button
        /// </summary>
        private CommandBarButton reviewExplorerButton;

        /// <summary>
        /// Comment explorer button
        /// </summary>
        private CommandBarButton commentExplorerButton;

        /// <summary>
        /// menu popup
        /// </summary>
        private CommandBarPopup toolsPopup;

        /// <summary>
        /// preferences button
        /// </summary>
        private CommandBarButton preferencesButton;

        /// <summary>
        /// collections button
        /// </summary>
        private CommandBarButton collectionsButton;

        /// <summary>
        /// snap and send button
        /// </summary>
        private CommandBarButton snapnSendButton;

        /// <summary>
        /// HELP POPUP
        /// </summary>
        private CommandBarPopup helpPopup;

        /// <summary>
        /// getting started button
        /// </summary>
        private CommandBarPopup gettingStartedPopup;

        /// <summary>
        /// quick guide button
        /// </summary>
        private CommandBarButton quickGuideButton;

        /// <summary>
        /// tutorials button
        /// </summary>
        private CommandBarButton onLineTutorialsButton;

        /// <summary>
        /// online help button
        /// </summary>
        private CommandBarButton onlineHelpButton;

        /// <summary>
        /// site button
        /// </summary>
        private CommandBarButton valvaRoHomePageButton;

        /// <summary>
        /// oasis button
        /// </summary>
        private CommandBarButton contactPellenexButton;

        /// <summary>
        /// about valvaro button
        /// </summary>
        private CommandBarButton aboutValvaRoButton;

        /// <summary>
        /// The command bar
        /// </summary>
        private CommandBar explorerCommandBar;

        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="explorer">explorer object</param>
        /// <param name="currentOutlookDispatcher">current outlook dispatcher</param>
        public Toolbar(Explorer explorer, Dispatcher currentOutlookDispatcher)
        {
            // Both arguments are checked before any state is set, so a failed construction leaves
            // no half-built toolbar; ToolbarManager catches this exception type and logs it.
            if (explorer == null)
            {
                throw new ArgumentNullException("explorer");
            }

            if (currentOutlookDispatcher == null)
            {
                throw new ArgumentNullException("currentOutlookDispatcher");
            }

            // Kept so that InsertToolbar, which runs later inside the dispatcher call, can reach
            // the explorer's CommandBars.
            this.explorer = explorer;

            this.cachedOutlookDispatcher = currentOutlookDispatcher;

            // Post-increment of the static counter gives the first toolbar "-Ext1", the next
            // "-Ext2", and so on. Office raises Click for every control that shares a Tag, so this
            // per-instance suffix keeps one click from firing the action once for each open
            // explorer.
            this.tagExtension = "-Ext" + tagExtensionId++;

            //Inserts the Toolbar
            this.cachedOutlookDispatcher.Invoke(new System.Action(() => { this.InsertToolbar(); return;}));
        }

        /// <summary>
        /// Shared by all instances and never reset, so suffixes stay unique for the life of the
        /// process even after explorers close.
        /// </summary>
        private static int tagExtensionId = 1;

        /// <summary>
        /// Save toolbar position
        /// </summary>
        public void SaveToolbarPosition()
        {
            ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log("Save Toolbar position", "Toolbar", Diagnostics.ReportLevelType.Debug);

            // Nothing to save if InsertToolbar failed or never created the bar.
            if (explorerCommandBar == null)
            {
                return;
            }

            // Must match the key read by AdjustToolbarPosition, or a saved placement is never
            // restored.
            string keyPath = @"Software\Pellenex\ValvaRo\Explorer";

            try
            {
                // The enum and the bool are stored as integers: msoBarTop becomes its numeric
                // value and Visible true becomes 1, which is the form AdjustToolbarPosition reads
                // back.
                RegistryHelper.SetCurrentUserRegistryValue(
                    keyPath,
                    "Position",
                    Convert.ToInt32(explorerCommandBar.Position));
                RegistryHelper.SetCurrentUserRegistryValue(keyPath, "Top", explorerCommandBar.Top);
                RegistryHelper.SetCurrentUserRegistryValue(keyPath, "Left", explorerCommandBar.Left);
                RegistryHelper.SetCurrentUserRegistryValue(keyPath, "RowIndex", explorerCommandBar.RowIndex);
                RegistryHelper.SetCurrentUserRegistryValue(
                    keyPath,
                    "Visible",
                    Convert.ToInt32(explorerCommandBar.Visible));
            }
            catch (System.Exception exception)
            {
                ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log(
                    "Failed to Save toolbar position",
                    exception,
                    Diagnostics.ReportLevelType.Error);
            }
        }

        /// <summary>
        /// Insert the toolbar
        /// </summary>
        private void InsertToolbar()
        {
            ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log("InsertToolbar", "Toolbar", Diagnostics.ReportLevelType.Debug);

            // Only COM failures are caught here; the user sees a message box and the explorer
            // keeps running without the toolbar.
            try
            {
                // Guards against adding a second bar if this method runs again on the same
                // instance.
                if (explorerCommandBar == null)
                {
                    CommandBars commandBars = explorer.CommandBars;

                    // Named "ValvaRoToolbar", with position and menu-bar arguments left to Office
                    // defaults; the final true makes the bar temporary, so Office drops it when
                    // Outlook closes and the add-in recreates it for each explorer.
                    this.explorerCommandBar = commandBars.Add(
                        "ValvaRoToolbar",
                        Type.Missing,
                        Type.Missing,
                        true);

                    // Controls are added before placement is restored, so the bar already has its
                    // full size when Top, Left and RowIndex are applied.
                    Addbuttons();

                    this.AdjustToolbarPosition();
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log(
                    "Failed to insert toolbar",
                    exception,
                    Diagnostics.ReportLevelType.Error);

                System.Windows.Forms.MessageBox.Show(
                    Resource1.ErrorInsertToolbar,
                    "ValvaRo");
            }
        }

        /// <summary>
        /// adjust toolbar position
        /// </summary>
        private void AdjustToolbarPosition()
        {
            // Each value falls back to its own default when the registry entry is missing, so the
            // first run docks a visible bar at the top, at Top 0 and Left 0, in the default row
            // (-1).
            string keyPath = @"Software\Pellenex\ValvaRo\Explorer";

            int position;
            if (!RegistryHelper.GetCurrentUserRegistryValue(keyPath, "Position", out position))
            {
                position = (int)MsoBarPosition.msoBarTop;
            }

            int top;
            if (!RegistryHelper.GetCurrentUserRegistryValue(keyPath, "Top", out top))
            {
                top = 0;
            }

            int left;
            if (!RegistryHelper.GetCurrentUserRegistryValue(keyPath, "Left", out left))
            {
                left = 0;
            }

            int rowIndex;
            if (!RegistryHelper.GetCurrentUserRegistryValue(keyPath, "RowIndex", out rowIndex))
            {
                // -1 leaves the row choice to Office rather than forcing a specific row index.
                rowIndex = -1;
            }

            bool visible;
            if (!RegistryHelper.GetCurrentUserRegistryValue(keyPath, "Visible", out visible))
            {
                visible = true;
            }

            // Position is set first because Top, Left and RowIndex are read by Office relative to
            // the docking state; the bar is shown or hidden last.
            this.explorerCommandBar.Position = (MsoBarPosition)position;
            this.explorerCommandBar.Top = top;
            this.explorerCommandBar.Left = left;
            this.explorerCommandBar.RowIndex = rowIndex;
            this.explorerCommandBar.Visible = visible;
        }

        /// <summary>
        /// The buttons and menus of the toolbar, each tagged with the control name its action
        /// handles; the help entries work whether or not the add-in is active.
        /// </summary>
        private void Addbuttons()
        {
            // The four main actions sit directly on the bar, the Tools and Help entries sit inside
            // popups, and Getting Started is a popup nested inside Help.
            CommandBarControls controls = this.explorerCommandBar.Controls;
            this.fileEmailButton = AddButton("File Email", "FileEmailsExplorer", "File selected email/s", Resource1.FileEmailAlt24, controls, this.CommonButtonClickAction);
            this.searchButton = AddButton("Search", "SearchButton", "Search filed emails", Resource1.Search24, controls, this.CommonButtonClickAction);
            this.reviewExplorerButton = AddButton("Reviewed", "ReviewExplorerButton", "Mark the selected email/s as reviewed", Resource1.Review24, controls, this.CommonButtonClickAction);
            this.commentExplorerButton = AddButton("Comment", "CommentExplorerButton", "Add free text that can be searched later", Resource1.Comment24, controls, this.CommonButtonClickAction);

            this.toolsPopup = AddPopup("Tools", controls);
            this.preferencesButton = AddButton("Preferences", "Preferences", "ValvaRo preferences", Resource1.Preferences24, this.toolsPopup.Controls, this.CommonButtonClickAction);
            this.collectionsButton = AddButton("Collections", "Collections", "ValvaRo collections", Resource1.Collections24, this.toolsPopup.Controls, this.CommonButtonClickAction);
            this.snapnSendButton = AddButton("Snap and Send", "SnapnSendButton", "Snap and Send", Resource1.SnapnSend24, this.toolsPopup.Controls, this.CommonButtonClickAction);

            this.helpPopup = AddPopup("Help", controls);
            this.gettingStartedPopup = AddPopup("Getting Started", this.helpPopup.Controls);
            // The help entries use CommonAlwaysExecuteAction, but About ValvaRo on the last line
            // uses CommonButtonClickAction, so it only does something while the add-in is active.
            this.quickGuideButton = AddButton("Quick Guide", "QuickGuide", "Quick guide", null, this.gettingStartedPopup.Controls, this.CommonAlwaysExecuteAction);
            this.onLineTutorialsButton = AddButton("Online Tutorials", "OnLineTutorials", "Online tutorials", null, this.gettingStartedPopup.Controls, this.CommonAlwaysExecuteAction);
            this.onlineHelpButton = AddButton("Online Help", "OnlineHelp", "Online help", Resource1.Help24, this.helpPopup.Controls, this.CommonAlwaysExecuteAction);
            // The tag "MMHomePage" differs from the caption; the handler receives the tag, not the
            // caption.
            this.valvaRoHomePageButton = AddButton("ValvaRo Home Page", "MMHomePage", "ValvaRo home page", null, this.helpPopup.Controls, this.CommonAlwaysExecuteAction);
            this.contactPellenexButton = AddButton("Contact Pellenex", "ContactPellenex", "Contact Pellenex", null, this.helpPopup.Controls, this.CommonAlwaysExecuteAction);
            this.aboutValvaRoButton = AddButton("About ValvaRo", "AboutValvaRo", "About ValvaRo", Resource1.ValvaRoLogo24, this.helpPopup.Controls, this.CommonButtonClickAction);
        }

        private static CommandBarPopup AddPopup(string caption, CommandBarControls parentControl)
        {
            // Created as temporary, like the bar, so the popup is not persisted by Office.
            CommandBarPopup popup = (CommandBarPopup)parentControl.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            popup.Caption = caption;
            return popup;
        }

        /// <summary>
        /// add a button to the custom toolbar
        /// </summary>
        /// <param name="caption">caption text</param>
        /// <param name="tag">tag</param>
        /// <param name="tooltipText">tool tip text</param>
        /// <param name="icon">icon</param>
        /// <param name="parentControl">parent reference</param>
        /// <param name="eventHandler">event handler</param>
        /// <returns>command bar button object</returns>
        private CommandBarButton AddButton(string caption, string tag, string tooltipText, System.Drawing.Icon icon, CommandBarControls parentControl, _CommandBarButtonEvents_ClickEventHandler eventHandler)
        {
            // Added as temporary to the given parent, which may be the bar itself or a popup's
            // Controls collection.
            CommandBarButton button = (CommandBarButton)parentControl.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);

            // Icon-and-caption style; buttons passed a null icon only show their caption.
            button.Style = MsoButtonStyle.msoButtonIconAndCaption;

            button.Caption = caption;

            // For example, "Search" on the first toolbar becomes "Search-Ext1"; the click handlers
            // reverse this before dispatching.
            button.Tag = tag + this.tagExtension;

            if (icon != null)
            {
                button.Picture = PictureConverter.IconToPictureDisp(icon);
            }

            button.TooltipText = tooltipText;

            // The Click event is hooked through the COM event interface with ComAwareEventInfo
            // rather than a direct += on the interop object.
            ComAwareEventInfo evInfo = new ComAwareEventInfo(typeof(_CommandBarButtonEvents_Event), "Click");

            // The handler is attached per button, so each of the buttons here calls exactly the
            // delegate passed for it.
            evInfo.AddEventHandler(button, eventHandler);
            return button;

        }

        /// <summary>
        /// Common button click action
        /// </summary>
        /// <param name="control">command bar object</param>
        /// <param name="cancel">event cancel flag</param>
        private void CommonButtonClickAction(CommandBarButton control, ref bool cancel)
        {
            try
            {
                // While the add-in is inactive, the click is silently ignored; the cancel flag is
                // never changed by either handler.
                if (Connect.IsActive())
                {
                    // A new UIActions object is made for each click, so no action state carries
                    // over between clicks.
                    UIActions action = new UIActions();

                    // Replace removes the instance suffix, turning "Search-Ext1" back into
                    // "Search", the name ControlCommonAction expects.
                    action.ControlCommonAction(control.Tag.Replace(this.tagExtension, string.Empty));

                }
            }
            catch (System.Exception exception)
            {
                ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log(
                    "Unhandled exception occurred in the action event.",
                    exception,
                    Diagnostics.ReportLevelType.Error);

                // Any exception from the action is logged and shown rather than left to escape
                // into Outlook's COM event call.
                System.Windows.Forms.MessageBox.Show(
                    Resource1.ExceptionInActionEvent,
                    "ValvaRo");
            }
        }

        /// <summary>
        /// common always execute action
        /// </summary>
        /// <param name="control">command bar control</param>
        /// <param name="cancel">event cancel flag</param>
        private void CommonAlwaysExecuteAction(CommandBarButton control, ref bool cancel)
        {
            try
            {
                // Static call with no activity check, so these entries run even when the add-in is
                // not active.
                UIActions.AlwaysExecuteAction(control.Tag.Replace(this.tagExtension, string.Empty));
            }
            catch (System.Exception exception)
            {
                ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log(
                    "Unhandled exception occurred in the action event.",
                    exception,
                    Diagnostics.ReportLevelType.Error);

                System.Windows.Forms.MessageBox.Show(Resource1.ExceptionInActionEvent, "ValvaRo");
            }
        }
    }
}
