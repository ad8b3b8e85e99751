/*
 * Builds index metadata for an item whose folder name holds a JSON location. For the SharePoint
 * protocol it downloads the file from the site, using the library URN, the folder and the item
 * name, into a temporary file. It hands that path to the base SharePoint builder and deletes the
 * file in a finally block, whether Build succeeds or throws. For other protocols no download
 * happens and the base builder receives an empty file name.
 */
using Cyredor.Search;
using Cyredor.Search.Mm;
using ValvaRo.Search;
using System;
using System.IO;
using Pellenex.Diagnostics;
using Newtonsoft.Json;
using Common.Utilities;
using ValvaRo.SharePoint.SearchUtilities;

namespace Pellenex.ValvaRo.Indexer.Components
{
    public class JsonLocationProtocolBuilder : global::ValvaRo.SharePoint.SearchUtilities.SharePointProtocolBuilder
    {
        public JsonLocationProtocolBuilder(Index indexData)
           : base(indexData)
        {

        }
        public Metadata Build(ScannedLocation item)
        {
            string fileName = string.Empty;
            try
            {
                // Trailing backslashes are trimmed because the scanner joins the JSON text and the
                // file name with a backslash.
                JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(item.FolderName.TrimEnd(@"\".ToCharArray()));
                //Check whether the protocol is Sharepoint
                if (jsonLocation.Protocol == Protocol.Sharepoint)
                {
                    string site = jsonLocation.Site;
                    string library_urn = jsonLocation.Library_urn;
                    string folder = jsonLocation.Folder;
                    string fileSPPath = JsonLocation.MergeStrings(JsonLocation.MergeStrings(library_urn, folder), item.ItemName);
                    SharePointManager spManager = new SharePointManager();
                    //Downloads the file to a temporary Indexer location
                    fileName = spManager.DownloadFile(site, fileSPPath);
                }
                return base.Build(fileName, item);
            }
            finally
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
        }
    }
}
