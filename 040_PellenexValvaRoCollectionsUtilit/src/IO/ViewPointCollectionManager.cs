using System;
using System.Data;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Collections.Utilities.Properties;
using ValvaRo.Viewpoint;
using ValvaRo.Viewpoint.SearchUtilities;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
    /// <summary>
    /// Collection file kept in a ViewPoint store. It is downloaded to a local temporary file to be
    /// read, and uploaded from one when saved. The comment read at load is reused when saving.
    /// </summary>
    public class ViewPointCollectionManager : CollectionFileManager
    {
        /// <summary>
        /// File comment
        /// </summary>
        private string initialComment;
                
        #region Constructor

        /// <summary>
        /// Instantiates a new instance of ViewPointCollectionManager
        /// </summary>
        /// <param name="fileName">Full file path</param>
        /// <param name="collectionType">Collection type</param>
        public ViewPointCollectionManager(string fileName, CollectionType collectionType): base(fileName, collectionType)
        {
        }

        #endregion

        #region Public Methods

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Builds dataset for the given file
        /// </summary>
        protected override void BuildDataSet()
        {
            // Returns null on any failure, and the download errors are only logged.
            var localTempFileName = GetDownloadedViewPointFile(FileName);
            try
            {
                // This check is inside the try block so the cleanup in finally still runs.
                // File.Exists is false for null.
                if (string.IsNullOrEmpty(localTempFileName))
                {
                    throw new FormatException(string.Format("Unable to get Collection file from ViewPoint: '{0}'", FileName));
                }

                dataSet = GetSchema();
                var validator = new XmlValidator(PathLocator.SchemaFile);
                validator.Validate(localTempFileName);

                if (validator.ErrorCount > 0)
                {
                    throw new FormatException(string.Format("Invalid Collection file, unable to open: '{0}'", FileName));
                }

                dataSet.ReadXml(localTempFileName);

                // The comment must be read before the finally block deletes the downloaded file.
                initialComment = GetComment(localTempFileName);
            }
            finally
            {
                // Clean up the locally downloaded temp file
                if (File.Exists(localTempFileName))
                {
                    File.Delete(localTempFileName);
                }
            }
        }

        /// <summary>
        /// Write data into the given collection file.
        /// </summary>
        /// <param name="collectionFile">Collection File Name</param>
        /// <param name="dataSet">data</param>
        /// <param name="lastWriteTimeOnLoad">Last written time of the file when collection is loaded</param>
        protected override void WriteCollectionFile(string collectionFile, DataSet dataSet, string lastWriteTimeOnLoad)
        {
            CollectionLogger.Instance.Log("Attempt to upload collection file into Viewpoint", collectionFile, ReportLevelType.Detailed);

            var localTempFileName = string.Empty;

            try
            {
                // The store's modified time must format the same way as the value captured at
                // load, or every save looks like a collision.
                var lastWriteTimeOnSave = FileLocator.GetLastModifiedTime(collectionFile, CollectionType.viewpointcollection.ToString())
                                                     .ToString();

                if (string.IsNullOrEmpty(lastWriteTimeOnLoad) || string.Equals(lastWriteTimeOnLoad, lastWriteTimeOnSave))
                {
                    var comment = GetUpdatedUsageComment(collectionFile);

                    localTempFileName = WriteTempCollectionFile(dataSet, comment);
                    
                    // A failed upload throws, so the caller does not take the save as done.
                    ViewPointUpload(collectionFile, localTempFileName, lastWriteTimeOnLoad);
                }
                else
                {
                    RaiseCollectionModifiedAfterLoadEvent();
                    CollectionLogger.Instance.Log("Reloaded the collection file changed by other user", string.Empty, ReportLevelType.Detailed);
                    throw new CollectionMidAirCollisionException();
                }
            }
            finally
            {
                if (File.Exists(localTempFileName))
                {
                    File.Delete(localTempFileName);
                }

                // The read-time registry entry is reset even when the save threw a collision
                // exception.
                SetEmptyCollectionReadTime(collectionFile);
            }
        }

        /// <summary>
        /// Adds data usage comment into the comment.
        /// </summary>
        /// <param name="fileName">Collection File Name</param>
        /// <returns>Updated comment</returns>
        protected override string GetUpdatedUsageComment(string fileName)
        {
            // Builds on the comment captured at load. The fileName argument is not used.
            return ConstructComment(initialComment);
        }

        /// <summary>
        /// Retrieves Comment value in the given collection file
        /// </summary>
        /// <param name="fileName">collection file</param>
        /// <returns>Comment</returns>
        private string GetComment(string fileName)
        {
            var comment = string.Empty;
            var reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;

            reader.MoveToFirstAttribute();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Comment)
                {
                    if (!reader.HasValue)
                    {
                        break;
                    }

                    comment = reader.Value;
                    break;
                }
            }

            reader.Close();

            return comment;
        }

        /// <summary>
        /// Revert the registry value to 0, when return from other collection
        /// </summary>
        /// <param name="fileName">Collection file path</param>
        private void SetEmptyCollectionReadTime(string fileName)
        {
            try
            {
                const string collectionSubKey = @"Software\Pellenex\ValvaRo\TORLEMEX\CollectionReadTime";

                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(collectionSubKey, true);

                if (registryKey != null)
                {
                    // Only updates a key that already exists. Errors are logged and never thrown.
                    registryKey.SetValue(fileName, "0");
                }
            }
            catch (Exception exception)
            {
                CollectionLogger.Instance.Log("Error in updating collection read time registry: " + fileName, exception, ReportLevelType.Error);
            }
        }

        /// <summary>
        /// To upload viewpoint document
        /// </summary>
        /// <param name="collectionFile">full path of the collection file</param>
        /// <param name="localTempFile">full path of the temporary file</param>
        /// <param name="lastWriteTimeOnLoad">file update time during load</param>
        private void ViewPointUpload(string collectionFile, string localTempFile, string lastWriteTimeOnLoad)
        {
            var delimiters = new[] { '/', '\\' };
            // A path with no '/' or '\' gives -1, and Substring then throws.
            var lastIndex = collectionFile.LastIndexOfAny(delimiters);

            var viewPointFolder = collectionFile.Substring(0, lastIndex);
            var viewPointFilename = collectionFile.Substring(lastIndex + 1);

            Uploader.Upload(viewPointFolder, localTempFile, viewPointFilename, true);

            CollectionLogger.Instance.Log("Uploaded into viewpoint", viewPointFilename, ReportLevelType.Detailed);
        }

        /// <summary>
        /// To download the collecion file from ViewPoint to local temporary path
        /// </summary>
        /// <param name="filePath">collection file path to be downloaed</param>
        /// <returns>Local temporary file path</returns>
        private string GetDownloadedViewPointFile(string filePath)
        {
            try
            {
                var delimiters = new[] { '/', '\\' };
                var lastIndex = filePath.LastIndexOfAny(delimiters);

                var vpFolder = filePath.Substring(0, lastIndex);
                var vpFilename = filePath.Substring(lastIndex + 1);

                // The temporary file is named after the collection itself, so two collections with
                // the same name would share this local path.
                var tempFile = Path.Combine(Path.GetTempPath(), vpFilename);
                
                var vpManager = new ViewpointManager(new ViewpointAdapter(vpFolder));
                var item = vpManager.GetViewPointItem(vpFolder, vpFilename);
                // A file that is not found and a download that fails both fall through to the null
                // return.
                if (item != null && vpManager.GetDocumentById(vpFolder, item.ScannedDocumentId, tempFile))
                {
                    return tempFile;
                }
            }
            catch (Exception ex)
            {
                CollectionLogger.Instance.Log("Error in retrieving the file: " + filePath, ex, ReportLevelType.Error);
            }

            return null;
        }

        #endregion
    }
}
