/*
 * Shows the single-location window for a folder and saves each location the user adds. ShowDialog
 * creates a WindowServices, subscribes to its LocationsAdded event and blocks in
 * ShowSingleLocationWindow. The handler saves through that same instance, so it relies on the
 * window field that ShowDialog sets. That field is usable only until the using block disposes it.
 */
namespace Pellenex.ValvaRo.SingleLocation
{
    internal class SingleLocation
    {
        #region Public Constructors

        /// <summary>
        /// The folder is an empty string when the app was started without exactly one argument.
        /// </summary>
        public SingleLocation(string folder)
        {
            this.folder = folder;
        }

        #endregion

        #region Internal methods

        internal void ShowDialog()
        {
            using (this.window = new Pellenex.ValvaRo.Collections.Workflow.WindowServices())
            {
                this.window.LocationsAdded += new Pellenex.ValvaRo.Collections.Utilities.Locations.FilingLocationsEventHandler(this.Window_LocationsAdded);
                this.window.ShowSingleLocationWindow(this.folder, 
                    false, 
                    Collections.Utilities.IO.RegistryLocator.LastUsedCollection, 
                    true,
                    true,
                    null);
            }
        }

        private void Window_LocationsAdded(object sender, Collections.Utilities.Locations.EditableLocationEventArgs e)
        {
            // Debug log
            Collections.Utilities.CollectionLogger.Instance.Log("Window_LocationsAdded", "LocationsAdded event handler", Diagnostics.ReportLevelType.Information);

            // The event's collection value is used as the target file name, both for Add and in
            // the warning texts.
            string fileName = e.Collection;

            try
            {
                // Save the collection file
                this.window.Add(fileName, e.Item, e.CollectionType);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                // Exception logging
                Collections.Utilities.CollectionLogger.Instance.Log("UnauthorizedAccessException occurred while adding location to collection", ex, Diagnostics.ReportLevelType.Warning);

                Collections.Workflow.CollectionsMessageBox.Show(string.Format("{0} \"{1}\".", Pellenex.ValvaRo.SingleLocation.Properties.Resources.WarningPermissionToSave, fileName), "Collections");
            }
            catch (Collections.Utilities.CollectionMidAirCollisionException ex)
            {                
                // Exception logging                
                Collections.Utilities.CollectionLogger.Instance.Log("CollectionMidAirCollisionException occurred from EditPanel Save as operation", ex, Diagnostics.ReportLevelType.Warning);
            }
            catch (Collections.Utilities.IO.DuplicateFoundException)
            {
                // A duplicate is rethrown without logging to whatever raised LocationsAdded. This
                // catch must stay ahead of the general one, which would otherwise swallow it. A
                // mid-air collision above is only logged, and the user sees no message.
                throw;
            }
            catch (System.Exception ex)
            {
                // Exception logging
                Collections.Utilities.CollectionLogger.Instance.Log("Unknown exception occurred while writing collection file", ex, Diagnostics.ReportLevelType.Warning);

                Collections.Workflow.CollectionsMessageBox.Show(string.Format("{0} \"{1}\". \n{2}", Pellenex.ValvaRo.SingleLocation.Properties.Resources.WarningUnknownErrorToSave, fileName, ex.Message), "Collections");
            }
        }
        #endregion

        private string folder;
        private Collections.Workflow.WindowServices window;
    }
}
