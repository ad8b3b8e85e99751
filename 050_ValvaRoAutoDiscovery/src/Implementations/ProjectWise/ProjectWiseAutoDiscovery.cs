using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Pellenex.ProjectWise;
using ValvaRo.AutoDiscovery.DataComponents;
using ValvaRo.AutoDiscovery.DataComponents.Database;
using ValvaRo.AutoDiscovery.Utilities;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    internal class ProjectWiseAutoDiscoveryUserState
    {
        public DateTime StartTime { get; set; }
        public int LocationsDiscovered { get; set; }
        public int FoldersDiscovered { get; set; }
        public int FoldersProcessed { get; set; }
        public int Queries { get; set; }
        public int Errors { get; set; }
        public PreviewLocation PreviewLocation { get; set; }
    }

    /// <summary>
    /// Finds the folders named TargetFolderName in each data source (below RequiredPath, when given)
    /// and writes one collection per data source, named from CollectionNames in the same order (or
    /// after the data source). A location is described by its path's folder at DescriptionLevel.
    /// Progress codes: 50 counts, 75 database update, 99 cancelled, 100 done, 0 error.
    /// </summary>
    internal class ProjectWiseAutoDiscovery
    {
        private readonly AutoDiscoverySettings _settings;

        public ProjectWiseAutoDiscovery(AutoDiscoverySettings settings)
        {
            _settings = settings;
        }

        public void RunAutoDiscovery(BackgroundWorker worker)
        {
            try
            {
                Statistics.ResetProjectWiseStatistics();
                Statistics.ProjectWise_DiscoveryStartTime = DateTime.Now;

                var split = new[] { ',' };
                string[] dataSources = _settings.DataSources.Split(split, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).ToArray();
                string[] collectionNames = _settings.CollectionNames.Split(split, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
                var collections = new List<Collection>();
                var locationCaches = new List<LocationCache>();

                for (int i = 0; i < dataSources.Length; i++)
                {
                    if (worker.CancellationPending)
                    {
                        worker.ReportProgress(99, GetUserState(null));
                        return;
                    }

                    var collection = new Collection(i < collectionNames.Length ? collectionNames[i] : dataSources[i], Protocol.ProjectWise);
                    if (!DiscoverDataSource(worker, dataSources[i], collection))
                    {
                        continue;
                    }

                    LoggerWithTelemetry.Log(LogProtocol.ProjectWise, LogEvent.ProjectWiseAutoDiscoveryData, dataSources[i] + ": " + collection.Locations.Count + " locations",
                        new Dictionary<string, string> { { "locations", collection.Locations.Count.ToString() } });
                    if (collection.Locations.Count > 0)
                    {
                        collections.Add(collection);
                    }

                    if (_settings.GenerateDataCaches)
                    {
                        var locationCache = new LocationCache(dataSources[i]);
                        locationCache.AddLocationsWithAccessData(collection.Locations);
                        locationCaches.Add(locationCache);
                    }
                }

                CollectionWriter.WriteCollectionsToFile(collections);

                if (_settings.GenerateDataCaches)
                {
                    worker.ReportProgress(75, GetUserState(null));
                    Directory.CreateDirectory(Globals.CentralProjectWiseDiscoveryCollectionsDirectory);
                    File.WriteAllText(Path.Combine(Globals.CentralProjectWiseDiscoveryCollectionsDirectory, "LocationCache.json"), JsonConvert.SerializeObject(locationCaches));
                    using (var securityStore = new CmsSecurityStore())
                    {
                        securityStore.UpdateDatabaseFromLocationCache(locationCaches);
                    }
                }

                worker.ReportProgress(100, GetUserState(null));
            }
            catch (Exception e)
            {
                Logger.Log(LogProtocol.ProjectWise, e);
                worker.ReportProgress(0, GetUserState(null));
            }
        }

        /// <summary>
        /// Adds the data source's target folders to the collection; false when it cannot be signed
        /// in to.
        /// </summary>
        private bool DiscoverDataSource(BackgroundWorker worker, string dataSource, Collection collection)
        {
            Logger.Log(LogProtocol.ProjectWise, "Attempting user login into " + dataSource);
            if (!PwDotNet.LoginToProjectWiseWithDefaultCreds(dataSource))
            {
                Statistics.ProjectWise_Errors++;
                Logger.Log(LogProtocol.ProjectWise, "Login failed: " + PwDotNet.aaApi_GetLastErrorMessage() + " " + PwDotNet.aaApi_GetLastErrorDetail());
                return false;
            }

            try
            {
                Statistics.ProjectWise_Queries++;
                int count = PwDotNet.aaApi_SelectProjectsByProp(null, _settings.TargetFolderName, null, null);
                if (count < 0)
                {
                    Statistics.ProjectWise_Errors++;
                    return true;
                }

                // The selection is read whole before the paths are asked for, as those calls may
                // select again.
                var folders = Enumerable.Range(0, count).Select(index => new
                {
                    Id = PwDotNet.aaApi_GetProjectId(index),
                    Guid = PwDotNet.aaApi_GetProjectGuidProperty((int)PwDotNet.ProjectProperty.ProjectGuid, index),
                    Access = PwDotNet.aaApi_GetProjectNumericProperty(PwDotNet.ProjectProperty.AccessMask, index),
                }).ToList();
                Statistics.ProjectWise_FoldersDiscovered += folders.Count;

                string requiredPath = _settings.RequiredPath.Replace('/', '\\').Trim('\\');
                foreach (var folder in folders)
                {
                    if (worker.CancellationPending)
                    {
                        return true;
                    }

                    Statistics.ProjectWise_FoldersProcessed++;
                    string namePath = PwDotNet.GetProjectNamePath(folder.Id);
                    if (requiredPath.Length > 0 && !namePath.StartsWith(requiredPath + "\\", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string[] names = namePath.Split('\\');
                    string description = names[Math.Min(Math.Max(_settings.DescriptionLevel, 1), names.Length) - 1];
                    var location = new Location("PW" + folder.Guid.ToString(), description, PwDotNet.GetProjectExactPathById(folder.Id), Protocol.ProjectWise)
                    {
                        AdditionalData = new ProjectWiseData(
                            new Permissions(new EntityAccess(0, (uint)folder.Access), new List<EntityAccess>(), new List<EntityAccess>(), new List<EntityAccess>()),
                            new Permissions())
                    };
                    collection.Locations.Add(location);
                    Statistics.ProjectWise_LocationsDiscovered++;
                    worker.ReportProgress(50, GetUserState(new PreviewLocation(collection.Name, description, location.Path)));
                }

                return true;
            }
            finally
            {
                PwDotNet.aaApi_LogoutByHandle(PwDotNet.aaApi_GetActiveDatasource());
            }
        }

        private static ProjectWiseAutoDiscoveryUserState GetUserState(PreviewLocation previewLocation)
        {
            return new ProjectWiseAutoDiscoveryUserState
            {
                StartTime = Statistics.ProjectWise_DiscoveryStartTime,
                LocationsDiscovered = Statistics.ProjectWise_LocationsDiscovered,
                FoldersDiscovered = Statistics.ProjectWise_FoldersDiscovered,
                FoldersProcessed = Statistics.ProjectWise_FoldersProcessed,
                Queries = Statistics.ProjectWise_Queries,
                Errors = Statistics.ProjectWise_Errors,
                PreviewLocation = previewLocation
            };
        }
    }
}
