/*
 * Uploads a local file to an S3 bucket in the EU West (Ireland) region as a multipart upload. The
 * access key, secret and bucket name are read from the current user's registry once, when the
 * class is first used. FileItemTEST1 starts the upload, sends the file in consecutive 5 MB parts,
 * then completes it with the collected part ETags. If any step after the upload has started
 * throws, the upload is aborted and the exception is passed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Amazon;
using Amazon.S3.Model;
using Amazon.S3;
using Microsoft.Win32;

namespace Pellenex.ValvaRo.CacheFiler
{
    public class AmazonLink
    {
        // Store the keys as static because then the keys are defined once if we wish to change them.
        private static string accessKeyID = (string)(Registry.CurrentUser.OpenSubKey(@"Software\Pellenex\ValvaRo\"))?.GetValue("AWSid", "YOUR_AWS_ACCESS_KEY_ID") ?? "YOUR_AWS_ACCESS_KEY_ID";
        /// <summary>
        /// Each value falls back to its default when the registry key is missing, because
        /// OpenSubKey then returns null, or when the named value is absent.
        /// </summary>
        private static string secretAccessKey = (string)(Registry.CurrentUser.OpenSubKey(@"Software\Pellenex\ValvaRo\"))?.GetValue("AWSsk", "YOUR_AWS_SECRET_ACCESS_KEY") ?? "YOUR_AWS_SECRET_ACCESS_KEY";
        private static string bucketName = (string)(Registry.CurrentUser.OpenSubKey(@"Software\Pellenex\ValvaRo\"))?.GetValue("AWSbk", "pellenex.experimental") ?? "pellenex.experimental";
                


        /// <summary>
        /// Method to test the amazon link
        /// </summary>
        public void FileItemTEST1(string source, string key)
        {
            try
            {
                var client = new AmazonS3Client(accessKeyID, secretAccessKey, RegionEndpoint.EUWest1);

                List<UploadPartResponse> uploadResponses = new List<UploadPartResponse>();


                InitiateMultipartUploadRequest initiateRequest = new InitiateMultipartUploadRequest { BucketName = bucketName, Key = key };

                InitiateMultipartUploadResponse initResponse =
                    client.InitiateMultipartUpload(initiateRequest);

                // A zero-length file makes the loop below send no parts.
                long lengh = new FileInfo(source).Length;
                // Define part size parameters
                long partSize = 5 * (long)Math.Pow(2, 20); // Part size is 5 MB.

                // Upload parts.
                try
                {
                    long filePosition = 0;
                    // Part numbers start at 1 and follow the file offsets: a 12 MB file gives
                    // parts 1, 2 and 3 at offsets 0, 5242880 and 10485760, and the loop stops once
                    // the offset reaches 15728640.
                    for (int i = 1; filePosition < lengh; i++)
                    {
                        UploadPartRequest uploadRequest = new UploadPartRequest { BucketName = bucketName, Key = key, UploadId = initResponse.UploadId,
                            PartNumber = i, PartSize = partSize, FilePosition = filePosition, FilePath = source };
                        
                        // Upload part and add response to our list.
                        uploadResponses.Add(client.UploadPart(uploadRequest));
                        filePosition += partSize;
                    }

                    // Complete upload.
                    CompleteMultipartUploadRequest completeRequest = new CompleteMultipartUploadRequest { BucketName = bucketName, Key = key, UploadId = initResponse.UploadId };
                    // S3 needs the ETag from every part response to join the parts into one
                    // object.
                    completeRequest.AddPartETags(uploadResponses);

                    CompleteMultipartUploadResponse completeUploadResponse =
                        client.CompleteMultipartUpload(completeRequest);
                }
                catch (Exception)
                {
                    // Abort upload.
                    client.AbortMultipartUpload(new AbortMultipartUploadRequest { BucketName = bucketName, Key = key, UploadId = initResponse.UploadId });
                    // Aborting before rethrowing stops the parts already uploaded from being kept
                    // under an unfinished upload.
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
   
}
