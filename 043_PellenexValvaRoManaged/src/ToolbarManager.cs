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
