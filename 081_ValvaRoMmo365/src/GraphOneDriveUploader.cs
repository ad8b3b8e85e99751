/*
 * Writes a JSON string as a file into the app folder of the signed-in user's OneDrive through
 * Microsoft Graph, using the token given at construction. UploadAsync checks its arguments, builds
 * a Graph client, encodes the text as UTF-8, and asks OneDriveUploadSelector whether the byte size
 * calls for one PUT of the content or a resumable upload session. Both paths first look up the
 * user's drive id and then address the file by its path under OneDriveGraphPaths.AppFolder, so an
 * existing file of that name is replaced.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Uploads json files into the OneDrive app folder through Microsoft Graph.
    /// </summary>
    internal sealed class GraphOneDriveUploader : IOneDriveUploader
    {
        /// <summary>
        /// 1,310,720 bytes is 1.25 MiB, which is four times 320 KiB; Graph upload session slices
        /// are sized in multiples of 320 KiB.
        /// </summary>
        private const int ResumableUploadSliceSizeBytes = 1310720;

        private readonly string graphToken;

        public GraphOneDriveUploader(string graphToken)
        {
            if (string.IsNullOrEmpty(graphToken))
            {
                throw new ArgumentException("A Graph access token is required.", nameof(graphToken));
            }

            this.graphToken = graphToken;
        }

        public async System.Threading.Tasks.Task UploadAsync(string fileName, string contentJson)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("A destination file name is required.", nameof(fileName));
            }

            if (contentJson == null)
            {
                throw new ArgumentNullException(nameof(contentJson));
            }

            var graphClient = Mmo365GraphClientFactory.CreateClient(graphToken);
            // Passing false leaves out the byte order mark, so the stream holds exactly the bytes
            // that the selector counts.
            var contentBytes = new UTF8Encoding(false).GetBytes(contentJson);

            using (var stream = new MemoryStream(contentBytes))
            {
                if (OneDriveUploadSelector.Select(contentJson) == UploadMethod.Resumable)
                {
                    await UploadResumableAsync(graphClient, fileName, stream).ConfigureAwait(false);
                    return;
                }

                var drive = await graphClient.Me.Drive.GetAsync().ConfigureAwait(false);
                await graphClient.Drives[drive.Id].Root.ItemWithPath(OneDriveGraphPaths.AppFolder + "/" + fileName)
                    .Content
                    .PutAsync(stream)
                    .ConfigureAwait(false);
            }
        }

        private static async System.Threading.Tasks.Task UploadResumableAsync(GraphServiceClient graphClient, string fileName, Stream stream)
        {
            // Setting conflictBehavior to replace makes the session overwrite an existing file
            // instead of failing or renaming it.
            var uploadProperties = new DriveItemUploadableProperties
            {
                OdataType = null,
                AdditionalData = new Dictionary<string, object>
                {
                    { "@microsoft.graph.conflictBehavior", "replace" }
                }
            };

            var drive = await graphClient.Me.Drive.GetAsync().ConfigureAwait(false);
            var uploadSession = await graphClient.Drives[drive.Id].Root.ItemWithPath(OneDriveGraphPaths.AppFolder + "/" + fileName)
                .CreateUploadSession
                .PostAsync(new Microsoft.Graph.Drives.Item.Items.Item.CreateUploadSession.CreateUploadSessionPostRequestBody { Item = uploadProperties })
                .ConfigureAwait(false);

            var uploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, stream, ResumableUploadSliceSizeBytes, graphClient.RequestAdapter);
            // There is no progress callback, and the upload gets at most three tries.
            var uploadResult = await uploadTask.UploadAsync(null, 3).ConfigureAwait(false);

            // An unsuccessful upload result does not throw on its own, so it is raised here as a
            // ServiceException that names the file.
            if (!uploadResult.UploadSucceeded)
            {
                throw new ServiceException("oneDriveResumableUploadFailed: Resumable OneDrive upload of '" + fileName + "' did not complete.");
            }
        }
    }
}
