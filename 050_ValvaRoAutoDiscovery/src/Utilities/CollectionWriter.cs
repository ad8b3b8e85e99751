/*
 * Writes discovered collections to disk as XML .mmcollection files, one per collection, in a
 * folder chosen by protocol and by whether central mode is on. Each file name is also added to a
 * CreatedCollections.txt list in that folder. Each location becomes a store element whose folder
 * value is either protocol-specific JSON or the plain path, depending on a global setting. A
 * second method writes the distinct drive IDs of all locations to UniqueDocLibs.txt.
 * GetCollectionsFolder and EncodeSpecialCharacters are the private helpers behind the first
 * method.
 */
using ValvaRo.AutoDiscovery.DataComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValvaRo.AutoDiscovery.Utilities
{
    public static class CollectionWriter
    {
        public static void WriteCollectionsToFile(List<Collection> collectionList)
        {
            // Passed as the append flag of the list writer: false for the first collection
            // truncates CreatedCollections.txt, and later names are appended. The flag is shared
            // across all collections, so when they go to different folders only the first folder's
            // list is truncated.
            bool firstTime = false;
            foreach (Collection col in collectionList)
            {
                string collectionsFolder = GetCollectionsFolder(col.Protocol);
                string createdCollectionsFile = Path.Combine(collectionsFolder, "CreatedCollections.txt");

                // Create the collections folder if it doesn't exist
                if (!Directory.Exists(collectionsFolder))
                {
                    Directory.CreateDirectory(collectionsFolder);
                }

                // Clean up the collection name for Windows file
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    // Changes the caller's Collection object, so the cleaned name stays on
                    // col.Name afterwards; for example "A/B" becomes "A-B", and that is also the
                    // name the list records.
                    col.Name = col.Name.Replace(c, '-');
                }

                // Write the file
                using (StreamWriter sw = new StreamWriter(Path.Combine(collectionsFolder, col.Name + ".mmcollection"), false))
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    sw.WriteLine("<valvaro xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                    sw.WriteLine("  <locations>");

                    foreach (Location loc in col.Locations)
                    {
                        sw.WriteLine("    <store id=\"" + loc.ID + "\">");
                        sw.WriteLine("      <type>msg</type>");
                        sw.WriteLine("      <description>" + EncodeSpecialCharacters(loc.Description) + "</description>");

                        // In JSON mode only SharePoint, Teams and ProjectWise are handled. Any
                        // other protocol throws here, leaving that .mmcollection file partly
                        // written and not listed in CreatedCollections.txt.
                        if (Globals.WriteLocationsInJsonFormat)
                        {
                            switch (col.Protocol)
                            {
                                case Protocol.SharePoint:
                                    sw.WriteLine("      <folder>Json:" + loc.GetSharePointJsonData() + "</folder>");
                                    break;
                                case Protocol.Teams:
                                    sw.WriteLine("      <folder>Json:" + loc.GetTeamsJsonData() + "</folder>");
                                    break;
                                case Protocol.ProjectWise:
                                    sw.WriteLine("      <folder>Json:" + loc.GetProjectWiseJsonData() + "</folder>");
                                    break;
                                default:
                                    throw new NotImplementedException("Unknown Collection Protocol");

                            }
                        }
                        else // Outlook friendly
                        {
                            // Only FileSystem paths are XML-encoded; paths of other protocols are
                            // written as they are.
                            if (col.Protocol == Protocol.FileSystem)
                            {
                                sw.WriteLine("      <folder>" + EncodeSpecialCharacters(loc.Path) + "</folder>");
                            }
                            else
                            {
                                sw.WriteLine("      <folder>" + loc.Path + "</folder>");
                            }
                        }

                        sw.WriteLine("    </store>");
                    }

                    sw.WriteLine("  </locations>");
                    sw.WriteLine("</valvaro>");
                }

                // Add a reference to the new file in the "CreatedCollections" file
                using (StreamWriter sw = new StreamWriter(createdCollectionsFile, firstTime))
                {
                    sw.WriteLine(col.Name + ".mmcollection");
                    firstTime = true;
                }

            }
        }

        /// <summary>
        /// Keeps drive IDs in first-seen order and skips repeats with List.Contains. A null DriveID
        /// is kept once like any other value and is written as an empty line. UniqueDocLibs.txt is
        /// overwritten on each call, and its folder is not created here, so it must already exist.
        /// </summary>
        public static void WriteUniqueDocLibIdsToFile(List<Collection> collectionList)
        {
            List<string> docLibIDs = new List<string>();

            foreach (Collection col in collectionList)
            {
                foreach (Location loc in col.Locations)
                {
                    if (!docLibIDs.Contains(loc.DriveID))
                    {
                        docLibIDs.Add(loc.DriveID);
                    }
                }
            }

            // Write the file
            using (StreamWriter sw = new StreamWriter(Path.Combine(Globals.SharePointOutputDirectory, "UniqueDocLibs.txt"), false))
            {
                foreach (string id in docLibIDs)
                {
                    sw.WriteLine(id);
                }
            }
        }


        #region private methods
        /// <summary>
        /// In central mode only SharePoint, FileSystem and ProjectWise have folders; otherwise only
        /// FileSystem, SharePoint, Teams and OneDrive do. Any other pairing, such as Teams in
        /// central mode, falls out of the switch and throws.
        /// </summary>
        private static string GetCollectionsFolder(Protocol protocol)
        {
            if (Globals.Settings.AutoDiscovery.CentralMode)
            {
                switch (protocol)
                {  
                    case Protocol.SharePoint:
                        return Globals.CentralSharePointDiscoveryCollectionsDirectory;
                    case Protocol.FileSystem:
                        return Globals.CentralFileSystemDiscoveryCollectionsDirectory;
                    case Protocol.ProjectWise:
                        return Globals.CentralProjectWiseDiscoveryCollectionsDirectory;
                }
            }
            else
            {
                switch (protocol)
                {
                    case Protocol.FileSystem:
                        return Globals.FileSystemCollectionsDirectory;
                    case Protocol.SharePoint:
                        return Globals.SharePointCollectionsDirectory;
                    case Protocol.Teams:
                        return Globals.TeamsCollectionsDirectory;
                    case Protocol.OneDrive:
                        return Globals.OneDriveCollectionsDirectory;
                }
            }

            throw new Exception("Unknown protocol");
        }

        private static string EncodeSpecialCharacters(string s)
        {
            // "&" must be replaced first; otherwise the "&" inside the entities added afterwards
            // would be escaped again, e.g. "<" would end as "&amp;lt;". A null s throws.
            return s.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
        #endregion



    }
}
