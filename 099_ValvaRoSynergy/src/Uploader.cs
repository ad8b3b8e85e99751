using Pellenex.Diagnostics;
using System.IO;
using System.Net.Http;

namespace ValvaRo.Synergy
{
    /// <summary>
    /// Files a document into a Synergy folder given by its location path, with or without "Synergy:".
    /// </summary>
    public class Uploader
    {
        /// <summary>
        /// Sends the file as a multipart POST (field "file") under the given name; a name already in
        /// the folder gets a new version. Returns whether the service took it; a path that does not
        /// resolve throws.
        /// </summary>
        public static bool Upload(string synergyFolderPath, string sourceFilePath, string fileName)
        {
            SynergyFolder folder = Utilities.GetFolderDetails(synergyFolderPath.TrimEnd('\\'));
            using (HttpClient client = Utilities.CreateSynergyClient())
            using (MultipartFormDataContent content = new MultipartFormDataContent())
            {
                content.Add(new ByteArrayContent(File.ReadAllBytes(sourceFilePath)), "file", fileName);
                string url = $"{Utilities.ApiURL}/api/v2/organisation/{folder.Slug}/Documents/Upload?projectId={folder.ProjectId}&folderId={folder.FolderId}";
                HttpResponseMessage response = client.PostAsync(url, content).Result;
                SynergyLogger.Instance.Log("Upload " + synergyFolderPath + "\\" + fileName, response.StatusCode.ToString(), ReportLevelType.Trace);
                return response.IsSuccessStatusCode;
            }
        }
    }
}
