/*
 * Root shape of the locations JSON. Settings fields start from the current UserSettings values
 * when constructed, so keys missing from parsed JSON keep those values.
 */
using Common.Registry;
using System.Collections.Generic;

namespace ValvaRo.Mmo365
{
    public class LocationsData
    {
        public string comment { get; set; }
        public long dataformat { get; set; }
        public Settings settings { get; set; }
        public List<LocationItem> locations { get; set; }
    }
	
    public class Settings
    {
        public bool enablefiledfolders = UserSettings.DropFoldersEnable;
        public bool enablefiledfolderscollectionprefix = UserSettings.ShowCollectionInQuickFileMenu;
        public string filedfoldersprefix = UserSettings.DropFoldersPrefix;

    }
}
