/*
 * Lists the subfolders for one level, filters them by that level's name rules and either starts
 * collections, records locations or passes each folder down to the next level. Each call handles
 * one parent folder, so the recursion visits one path through the tree per chain of levels.
 * Listing errors are counted in Statistics and give an empty list, so one bad folder does not stop
 * the rest of the walk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using ValvaRo.AutoDiscovery.DataComponents;

namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    internal class SetupLevelFolder : SetupLevel
    {
        public SetupLevelFolder()
        {
        }

        /// <summary>
        /// Returns the direct subfolders of previousPath that match the pattern. A blank pattern
        /// lists every subfolder, and a missing path gives an empty list.
        /// </summary>
        private List<string> GetFolders(string previousPath, string searchPattern)
        {
            var directories = new List<string>();

            if (string.IsNullOrWhiteSpace(searchPattern))
            {
                searchPattern = "*";
            }

            try
            {
                if (Directory.Exists(previousPath))
                {
                    directories = Directory.GetDirectories(previousPath, searchPattern, SearchOption.TopDirectoryOnly).ToList();
                }
            }
            catch (IOException)
            {
                // An IOException counts as a forbidden error and any other failure as unknown; in
                // both cases the list returned is empty.
                Statistics.FileSystem_ForbiddenErrors++;
            }
            catch (Exception)
            {
                Statistics.FileSystem_UnknownErrors++;
            }

            return directories;
        }

        private List<string> GetFolderListForCurrentLevel(string previousFolder)
        {
            List<string> folders = new List<string>();

            // An ignore level lists every subfolder and removes those that match its name. Prefix
            // is checked before suffix, then partial match, then an exact match. Example: [ip]
            // with the name "old" removes "old_logs" and keeps "logs".
            if (Ignore)
            {
                folders = GetFolders(previousFolder, null);

                if (IgnorePrefix)
                {
                    if (HasCaseInsensitiveName)
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).ToLowerInvariant().StartsWith(LIName)).ToList();
                    }
                    else
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).StartsWith(Name)).ToList();
                    }
                }
                else if (IgnoreSuffix)
                {
                    if (HasCaseInsensitiveName)
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).ToLowerInvariant().EndsWith(LIName)).ToList();
                    }
                    else
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).EndsWith(Name)).ToList();
                    }
                }
                else if (HasPartialNameMatch)
                {
                    if (HasCaseInsensitiveName)
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).ToLowerInvariant().Contains(LIName)).ToList();

                    }
                    else
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).Contains(Name)).ToList();
                    }
                }
                else
                {
                    if (HasCaseInsensitiveName)
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).ToLowerInvariant().Equals(LIName)).ToList();
                    }
                    else
                    {
                        folders = folders.Where(f => !Path.GetFileName(f).Equals(Name)).ToList();
                    }
                }
            }
            else if (string.IsNullOrEmpty(Name))
            {
                folders = GetFolders(previousFolder, null);
            }
            else if (HasPartialNameMatch)
            {
                // The wildcard pattern narrows the listing, and the in-memory filter then applies
                // the case rule. With [ci], the lowercased folder name must contain LIName.
                var filterfolders = GetFolders(previousFolder, "*" + Name + "*");

                if (HasCaseInsensitiveName)
                {
                    folders = filterfolders.Where(f => Path.GetFileName(f).ToLowerInvariant().Contains(LIName)).ToList();
                }
                else
                {
                    folders = filterfolders.Where(f => Path.GetFileName(f).Contains(Name)).ToList();
                }
            }
            else
            {
                // Even an exact match lists with "*name*" first; Equals then keeps only whole-name
                // matches. Example: the name "data" with [ci] keeps "DATA" and drops "olddata"
                // from whatever the listing returns.
                var filterfolders = GetFolders(previousFolder, "*" + Name + "*");

                if (HasCaseInsensitiveName)
                {
                    folders = filterfolders.Where(f => Path.GetFileName(f).ToLowerInvariant().Equals(LIName)).ToList();
                }
                else
                {
                    folders = filterfolders.Where(f => Path.GetFileName(f).Equals(Name)).ToList();
                }
            }

            return folders;
        }

        /// <summary>
        /// The collection level is checked before the target level, and every other level only
        /// passes folders down. The description grows by one folder name at each description level.
        /// </summary>
        public void DiscoverFolders(string parentDir, Collection collection, string description, BackgroundWorker worker)
        {
            List<string> folders = GetFolderListForCurrentLevel(parentDir);

            // Check if folders exist
            if (folders.Count > 0)
            {
                if (IsCollectionLevel)
                {
                    // Null means no earlier level created a list, so this level creates its own,
                    // which GetDiscoveredLocations later finds.
                    if (CollectionList == null)
                    {
                        CollectionList = new List<Collection>();
                    }

                    foreach (var folder in folders)
                    {
                        // Each folder starts its own collection, named after the folder, which
                        // replaces the one passed in.
                        collection = new Collection(Path.GetFileName(folder), Protocol.FileSystem);
                        (NextLevel as SetupLevelFolder).DiscoverFolders(folder, collection, description, worker);

                        // Collections without any location are not added.
                        if (collection.Locations.Count > 0)
                        {
                            CollectionList.Add(collection);
                        }
                    }
                }
                else if (IsTargetLevel)
                {
                    foreach (var folder in folders)
                    {
                        // The folder name is added to the description only on a description level;
                        // otherwise the inherited text is used as it is.
                        string childDescription = IsDescriptionLevel ? ModifyDescription(description, Path.GetFileName(folder)) : description;

                        collection.Locations.Add(new Location(
                            SetupUtilities.ConstructIdFromFolderPath(folder),
                            childDescription,
                            folder,
                            Protocol.FileSystem));

                        // The shared counter is raised before the snapshot is taken, so the report
                        // already includes this location.
                        Statistics.FileSystem_LocationsDiscovered++;

                        worker.ReportProgress(1, GetFileSystemUserState(new PreviewLocation(collection.Name, childDescription)));
                    }
                }
                else
                {
                    foreach (var folder in folders)
                    {
                        (NextLevel as SetupLevelFolder).DiscoverFolders(folder, collection, IsDescriptionLevel ? ModifyDescription(description, Path.GetFileName(folder)) : description, worker);
                    }
                }
            }
        }
    }
}
