using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.FilingUI.Model;
using Pellenex.ValvaRo.FilingUI.IO;


namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// toolbar manager class
    /// </summary>
    internal class ToolbarManager
    {
        #region "Private Members"
        /// <summary>
        /// explorers collection
        /// </summary>
        private Explorers explorers;

        /// <summary>
        /// cached outlook dispatcher
        /// </summary>
        private Dispatcher cachedOutlookDispatcher;

        /// <summary>
        /// application object
        /// </summary>
        private Application application;

        /// <summary>
        /// main explorer object
        /// </summary>
        private Explorer mainExplorer;

        /// <summary>
        /// toolbar dictionary key and valu pair
        /// </summary>
        private Dictionary<int, Toolbar> toolbars;

        #endregion

        /// <summary>
        /// Puts the toolbar on every explorer, now and as they open, and keeps its position as
        /// they close.
        /// </summary>
        /// <param name="application">application object</param>
        /// <param name="outlookDispatcher">the dispatcher of Outlook's thread</param>
        public ToolbarManager(Application application, Dispatcher outlookDispatcher)
        {
            this.application = application;
            this.cachedOutlookDispatcher = outlookDispatcher;
            this.toolbars = new Dictionary<int, Toolbar>();
            this.explorers = application.Explorers;
            this.explorers.NewExplorer += this.Follow;
            this.mainExplorer = application.ActiveExplorer();
            if (this.mainExplorer != null)
            {
                this.Follow(this.mainExplorer);
            }
        }

        /// <summary>
        /// Adds the toolbar to the explorer and removes it when the explorer closes.
        /// </summary>
        /// <param name="explorer">explorer object</param>
        private void Follow(Explorer explorer)
        {
            this.Add(explorer);
            ((ExplorerEvents_10_Event)explorer).Close += () => this.Remove(explorer);
        }

        /// <summary>
        /// add tool bar
        /// </summary>
        /// <param name="explorer">explorer object</param>
        private void Add(Explorer explorer)
        {
            ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log("Toolbar add()", "Toolbar", Diagnostics.ReportLevelType.Debug);

            try
            {
                // The constructor inserts the toolbar synchronously through the dispatcher before
                // it returns.
                Toolbar toolbar = new Toolbar(explorer, this.cachedOutlookDispatcher);
                // The explorer's hash code is the key. Dictionary.Add throws ArgumentException on
                // a duplicate key, and that is not caught here, only ArgumentNullException is.
                this.toolbars.Add(explorer.GetHashCode(), toolbar);
            }
            catch (ArgumentNullException exception)
            {
                ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log("Failed to add toolbar", exception, Diagnostics.ReportLevelType.Debug);
            }
        }

        /// <summary>
        /// Remove a toolbar
        /// </summary>
        /// <param name="explorer">explorer object</param>
        private void Remove(Explorer explorer)
        {
            try
            {
                // Unknown explorers are skipped, so removing one twice or removing an explorer
                // with no toolbar does nothing.
                if (this.toolbars.ContainsKey(explorer.GetHashCode()))
                {
                    Toolbar toolbar = toolbars[explorer.GetHashCode()];

                    // The position is saved before the entry is dropped. SaveToolbarPosition
                    // catches its own registry errors, so removal still proceeds if the save
                    // fails.
                    toolbar.SaveToolbarPosition();

                    this.toolbars.Remove(explorer.GetHashCode());
                }
            }
            catch (System.Exception exception)
            {
                ((Diagnostics.Logger)ManagedAddInLogger.Instance).Log(
                    "Toobar Manager remove operation failed.",
                    exception,
                    Diagnostics.ReportLevelType.Debug);
            }
        }
    }
}
