/*
 * Runs one auto discovery pass over every protocol handler: each enabled handler has its resolved
 * rules logged, its collections fetched and, if its collections update rule allows, written to the
 * stores database, while each disabled handler has its collections disabled. A handler whose pass
 * throws or whose rule is not met is queued and retried after a one-minute wait, for at most two
 * further rounds. RetrieveAndUpdateLocations turns a handler's collections into store updates,
 * keeps incomplete collections by their stored id, and then disables every other collection of
 * that protocol unless only adding and updating is configured. ProcessTracker.WritingToDatabase is
 * raised only around those store writes.
 */
using ValvaRo.Authentication;
using ValvaRo.Huddle;
using ValvaRo.Procore;
using ValvaRo.Synergy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using Pellenex.ValvaRo.StoresDb;
using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.ProjectWise;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Class that encapsulates all the functions required for auto discovery of locations
    /// </summary>
    public class AutoDiscoveryLocationsManager
    {
        /// <summary>
        /// Method to update autodiscovery locations for all supported protocols
        /// </summary>
        public void UpdateAutoDiscoverLocations()
        {
            //note that the order of these managers does matter - the file system one must come before the others
            List<IAutoDiscovery> locationManagers = GetAutoDiscoveryLocationManagers();
            // Holds handlers whose pass returned false, whether through an exception or an unmet
            // collections rule; both cases are retried the same way.
            List<IAutoDiscovery> retryList = new List<IAutoDiscovery>();
            foreach (IAutoDiscovery locationManager in locationManagers)
            {
                if (locationManager.IsDiscoveryEnabled())
                {
                    locationManager.LogResolvedUpdateRules();
                    bool locationsFetchedSuccessFully = RetrieveAndUpdateLocations(locationManager);
                    if (!locationsFetchedSuccessFully)
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log("Adding to retry queue", locationManager.Protocol.ToString());
                        retryList.Add(locationManager);
                    }
                }
                else
                {
                    // A disabled protocol is never fetched; DisableLocations instead disables each
                    // collection of this type and protocol in the store.
                    locationManager.DisableLocations();
                }
            }
            AutoDiscoveryLocationsLogger.Instance.Flush();

            //if some of the locations didn't get fetched successfully, then retry after a minute
            int retryCount = 3;
            int count = 1;
            // count is pre-incremented from 1, so the body runs with count 2 and then 3 and stops
            // at 4, giving at most two retry rounds, each after a 60-second sleep, and fewer if
            // the retry list empties first.
            while (++count <= retryCount && retryList.Count > 0)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("auto discovery failed for few protocols. Sleep for min and retry once", count.ToString());
                Thread.Sleep(60 * 1000);
                // Walking backwards lets RemoveAt drop a handler that succeeded without shifting
                // the indexes still to be visited.
                for (int i=retryList.Count-1; i >= 0; i--)
                {
                    IAutoDiscovery locationFetcher = retryList[i];
                    AutoDiscoveryLocationsLogger.Instance.Log("Retrying auto discovery locations attempt", locationFetcher.Protocol.ToString());
                    bool locationsFetchedSuccessFully = RetrieveAndUpdateLocations(locationFetcher);
                    if (locationsFetchedSuccessFully)
                    {
                        retryList.RemoveAt(i);
                    }
                }
            }
            AutoDiscoveryLocationsLogger.Instance.Flush();
        }

        private List<IAutoDiscovery> GetAutoDiscoveryLocationManagers()
        {
            // A new instance of each handler is built on every call, and constructors such as
            // FileSystemAutoDiscovery's read their update rules from UserSettings at that point,
            // so settings are picked up fresh for each run.
            return new List<IAutoDiscovery> { new FileSystemAutoDiscovery(), new TeamsAutoDiscovery(), new ViewPointAutoDiscovery(),
                                                            new SynergyAutoDiscovery(), new ProcoreAutoDiscovery(),
                                                            new SharePointAutoDiscovery(), new QuatatorAutoDiscovery(), 
                                                            new HuddleAutoDiscovery(), new OneDriveAutoDiscovery(), new CyredorPDEAutoDiscovery(), new ProjectwiseAutoDiscovery() };
        }

        /// <summary>
        /// Returns true only when the collections rule was met and every store write finished
        /// without throwing; any exception, including those GetCollections throws for failed
        /// authentication or bad setup, is logged at Error level and turned into false.
        /// </summary>
        private bool RetrieveAndUpdateLocations(IAutoDiscovery locationManager)
        {
            bool fetchedSuccessfully = true;
            string protocolName = locationManager.Protocol.ToString();
            try
            {
                //fetch locations
                AutoDiscoveryLocationsLogger.Instance.Log("Starting Auto Discovery", protocolName);
                IEnumerable<Collection> discoveredCollections = locationManager.GetCollections();
                AutoDiscoveryLocationsLogger.Instance.Log("Retrieved Auto Discovery Collections", protocolName + " " + discoveredCollections.Count());

                //evaluate rule
                bool needToProceed = false;
                bool onlyAddAndUpdateRule = false;
                // Active collections already stored for this protocol, the baseline for the
                // missing-count rules below.
                int numberOfCollections = locationManager.GetCollectionCount();
                string evaluatedRule = "";

                // Each case decides needToProceed; a rule value that no case matches leaves it
                // false, so the protocol is treated as failed and queued for retry.
                switch(locationManager.CollectionsUpdateRule)
                {
                    case CollectionsUpdateRule.AddUpdateAndRemoveIfMoreThan0Discovered:
                        if (discoveredCollections.Count() > 0)
                            needToProceed = true;
                        evaluatedRule = "More than 0 collections discovered";
                        break;
                    case CollectionsUpdateRule.AddUpdateAndRemove:
                        needToProceed = true;
                        evaluatedRule = "No condition";
                        break;
                    case CollectionsUpdateRule.AddAndUpdate:
                        needToProceed = true;
                        onlyAddAndUpdateRule = true;
                        evaluatedRule = "Only add and update";
                        break;
                    case CollectionsUpdateRule.AddUpdateAndRemoveIfMax3Missing:
                        // Example: 10 stored and 7 discovered gives 3 missing, which passes; 6
                        // discovered gives 4 and fails. Discovering more than are stored gives a
                        // negative number, which always passes.
                        if ((numberOfCollections - discoveredCollections.Count()) <= 3)
                            needToProceed = true;
                        evaluatedRule = "3 collections missing at most";
                        break;
                    case CollectionsUpdateRule.AddUpdateAndRemoveIfMax1Missing:
                        if ((numberOfCollections - discoveredCollections.Count()) <= 1)
                            needToProceed = true;
                        evaluatedRule = "1 collection missing at most";
                        break;
                }
                if (needToProceed)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Collections update condition met for protocol: " + protocolName, evaluatedRule);
                }
                else
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Collections update condition NOT met for protocol: " + protocolName, evaluatedRule, ReportLevelType.Warning);
                    // Returning before any write leaves the store untouched and sends the protocol
                    // to the retry list.
                    return false;
                }

                //Initialize a list to hold the Ids corresponding to explored collectionNames
                ProcessTracker.WritingToDatabase = true;
                List<int> collectionIdsToKeep = new List<int>();
                foreach (Collection collection in discoveredCollections)
                {
                    //first check if the collection has Incomplete Results
                    if (collection.HasIncompleteResults)
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log("Incomplete Auto Discovery Collection", collection.Name + ", Locations:" + collection.Locations.Count());
                        //Get the Id of the collection
                        int id = locationManager.GetCollectionId(collection);
                        // An incomplete collection is not rewritten, but its stored id is kept so
                        // the disable step below leaves it loaded; -1 means it was never stored,
                        // so there is nothing to keep.
                        if (id != -1)
                            collectionIdsToKeep.Add(id);
                    }
                    else
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log("Complete Auto Discovery Collection", collection.Name + ", Locations:" + collection.Locations.Count());
                        AutoDiscoveryLocationsLogger.Instance.Log("Updating Collection in Stores.db", collection.Name);
                        // Inserts or updates the collection, applying the handler's
                        // LocationsUpdateRule to its locations, and returns the id whether or not
                        // the locations were changed.
                        int collectionId = locationManager.UpdateCollectionInStoresDb(collection);
                        collectionIdsToKeep.Add(collectionId);
                    }
                }

                //dont disable anything, if UI is set to only add and update
                if (UserSettings.OnlyAddAndUpdateAutoDiscoveryCollections || onlyAddAndUpdateRule)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("No collections have been disabled. ", "Protocol:" + protocolName);
                    string ids = "";
                    foreach (int i in collectionIdsToKeep)
                        ids = ids + i.ToString() + " ";
                    // Logs the ids that would have been kept, so the set still shows in the log
                    // even though nothing is disabled.
                    AutoDiscoveryLocationsLogger.Instance.Log("NOT Disabling collections for protocol:" + protocolName, "Where IDs not in:" + (String.IsNullOrWhiteSpace(ids) ? "None" : ids));
                }
                else
                {
                    //Disable all the autodiscovery collections except the ones in collectionIdsToKeep
                    locationManager.DisableExtraCollectionsForProtocol(collectionIdsToKeep);
                }
                // Cleared here and in the catch block so the flag does not stay raised after a
                // failed write.
                ProcessTracker.WritingToDatabase = false;
            }
            catch (Exception ex)
            {
                fetchedSuccessfully = false;
                ProcessTracker.WritingToDatabase = false;
                AutoDiscoveryLocationsLogger.Instance.Log("Unhandled exception in auto discovery locations: " + protocolName, ex, ReportLevelType.Error);
            }
            return fetchedSuccessfully;
        }
    }
}
