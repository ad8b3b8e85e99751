/*
 * Holds one level's name and matching flags together with links to the levels before and after it.
 * CollectionList falls back along PreviousLevel, TargetLevelStructureType walks forward along
 * NextLevel, and ModifyDescription builds the description text handed down the chain.
 * GetFileSystemUserState copies the shared Statistics counters into a progress payload.
 */
using System.Collections.Generic;

using ValvaRo.AutoDiscovery.DataComponents;

namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    internal class SetupLevel
    {
        private string _name;
        private List<Collection> _collectionList;

        public SetupLevel()
        {
        }

        /// <summary>
        /// Returns this level's own list, or else the nearest earlier level's, so lower levels add
        /// to the list created by the collection level above them. The setter changes only this
        /// level.
        /// </summary>
        public List<Collection> CollectionList
        {
            get
            {
                if (_collectionList != null)
                {
                    return _collectionList;
                }
                else if (PreviousLevel != null)
                {
                    return PreviousLevel.CollectionList;
                }

                return null;
            }
            set
            {
                _collectionList = value;
            }
        }
        /// <summary>
        /// Walks forward through NextLevel until it reaches a level flagged as the target, and
        /// returns that level.
        /// </summary>
        public object TargetLevelStructureType
        {
            get
            {
                if (IsTargetLevel)
                {
                    return this;
                }
                else
                {
                    return NextLevel.TargetLevelStructureType;
                }
            }
        }
        public SetupLevel PreviousLevel { get; set; }
        public SetupLevel NextLevel { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // LIName is a lowercase copy used in case-insensitive matches, so it changes with
                // every assignment to Name.
                LIName = value.ToLowerInvariant();
            }
        }
        public string LIName { get; set; }
        public bool IsDescriptionLevel { get; set; }
        public bool IsDescriptionPartLevel { get; set; }
        public bool IsDescriptionPartPrefix { get; set; }
        public bool IsCollectionLevel { get; set; }
        public bool IsTargetLevel { get; set; }
        public bool HasPartialNameMatch { get; set; }
        public bool HasCaseInsensitiveName { get; set; }
        public bool Ignore { get; set; }
        public bool IgnorePrefix { get; set; }
        public bool IgnoreSuffix { get; set; }
        /// <summary>
        /// A blank description is replaced by the modification. Otherwise the modification goes
        /// after it unless this is a [dp] level. Example: "Sales" and "North" give "Sales - North";
        /// on a [dp] level they give "North - Sales".
        /// </summary>
        public string ModifyDescription(string description, string modification)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                return modification;
            }
            else
            {
                if (IsDescriptionPartLevel)
                {
                    if (IsDescriptionPartPrefix)
                    {
                        return modification + " - " + description;
                    }
                    else
                    {
                        return description + " - " + modification;
                    }
                }
                else
                {
                    return description + " - " + modification;
                }

            }
        }
        /// <summary>
        /// Copies the Statistics counters as they stand now, so each progress report carries its
        /// own snapshot.
        /// </summary>
        public FileSystemUserState GetFileSystemUserState(PreviewLocation location = null)
        {
            return new FileSystemUserState
            {
                StartTime = Statistics.FileSystem_DiscoveryStartTime,
                LocationsDiscovered = Statistics.FileSystem_LocationsDiscovered,
                ForbiddenErrors = Statistics.FileSystem_ForbiddenErrors,
                UnknownErrors = Statistics.FileSystem_UnknownErrors,
                InvalidDirectories = Statistics.FileSystem_InvalidDirectories,
                InaccessibleDirectories = Statistics.FileSystem_InaccessibleDirectories,
                PreviewLocation = location,
            };
        }
    }
}
