/*
 * Checks the inputs for adding one filing location to an existing collection file, builds a
 * single-entry list from them and hands it to a CollectionsManager as a staging addition. A failed
 * check or an exception from the manager is written to the console and becomes a false return
 * rather than being thrown. The manager is disposed however the call ends.
 */
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using System;

namespace ValvaRo.AppendLocation
{
    public class LocationAppender
    {
        public LocationAppender()
        {
        }

        public bool AppendLocation(string collectionPath, string locationPath, string description, FilingLocationUsageType usageType)
        {

            bool hasTransferSucceed = false;

            // The collection file must already exist. A null, blank or missing path stops here,
            // before any manager is created.
            if (string.IsNullOrWhiteSpace(collectionPath) || !System.IO.File.Exists(collectionPath))
            {
                Console.WriteLine("Collection path is empty or file does not exist. Stopping AppendLocation");
                return false;
            }

            if(string.IsNullOrWhiteSpace(locationPath))
            {
                Console.WriteLine("Location path is empty. Stopping AppendLocation");
                return false;
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                Console.WriteLine("Location descriptions is empty. Stopping AppendLocation");
                return false;
            }
            

            // The list holds exactly one entry, so each call passes a single location to AddTo.
            System.Collections.Generic.List<EditableFilingLocation> locations = new System.Collections.Generic.List<EditableFilingLocation>();
            locations.Add(EditableFilingLocation.Build(locationPath, description, usageType));

            CollectionsManager service = null;
            try
            {
                service = new CollectionsManager();
                service.AddTo(collectionPath, locations, CollectionType.Staging);
                // This flag is set only after AddTo returns without throwing. Every caught
                // exception leaves it false, so the caller sees failure.
                hasTransferSucceed = true;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                Console.WriteLine("UnauthorizedAccessException occurred while adding location to collection: " + ex.Message);
                Console.WriteLine(ex);
            }
            catch (DuplicateFoundException ex)
            {
                // If AddTo throws DuplicateFoundException, it is reported separately from other
                // errors but still yields false.
                Console.WriteLine("Location already exists. Duplicates not allowed. " + ex.Message);
                Console.WriteLine(ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown exception occurred while writing collection file: " + ex.Message);
                Console.WriteLine(ex);
            }
            finally {
                // The service is still null if the CollectionsManager constructor threw, so this
                // check keeps the finally block from raising a second exception.
                if(service != null)
                {
                    service.Dispose();
                }
            }

            return hasTransferSucceed;
        }

    }
}
