/*
 * Loads, saves and moves a collection file held in a SharePoint library. Loading downloads the
 * file as a stream, checks it against the schema, fills the inherited dataSet and keeps the file's
 * first XML comment in initialComment. Saving first compares the remote last-modified time with
 * the one taken at load. It then writes a local temp file carrying the updated comment, uploads
 * it, and resets a per-file registry value. Every remote path is split at its last '/' or '\' into
 * a folder and a file name before SharePoint or Viewpoint is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Collections.Utilities.Properties;
using ValvaRo.SharePoint.SearchUtilities;
using ValvaRo.SharePoint.REST;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
    public class SharePointCollectionManager : CollectionFileManager
    {
        /// <summary>
        /// File comment
        /// </summary>
        private string initialComment;

        #region Constructor

        /// <summary>
        /// Instantiates a new instance of SharePointCollectionManager
        /// </summary>
        /// <param name="fileName">Full file path</param>
        /// <param name="collectionType">Collection type</param>
        public SharePointCollectionManager(string fileName, CollectionType collectionType)
            : base(fileName, collectionType)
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
            // The stream is disposed when this block ends, so validation, ReadXml and the comment
            // read must all happen inside it.
            using (var fileStream = GetFileStream(FileName))
            {
                // GetFileStream logs its own errors and returns null instead of throwing, so a
                // failed download shows up here as a null stream.
                if (fileStream == null)
                {
                    throw new FormatException(string.Format("Unable to get Collection file from Sharepoint: '{0}'", FileName));
                }

                // GetSchema replaces any earlier dataSet, so each load starts from whatever
                // GetSchema returns before ReadXml fills it.
                dataSet = GetSchema();
                var validator = new XmlValidator(PathLocator.SchemaFile);
                // Validation reads the stream forward, which is why the position is reset below
                // before ReadXml reads the same stream.
                validator.Validate(fileStream);

                // Any schema error aborts the load; by this point dataSet has already been
                // replaced by the result of GetSchema.
                if (validator.ErrorCount > 0)
                {
                    throw new FormatException(string.Format("Invalid Collection file, unable to open: '{0}'", FileName));
                }

                // Setting Position needs a seekable stream, because the one downloaded stream is
                // read three times: validation, ReadXml and GetComment.
                if (fileStream.Position != 0)
                    fileStream.Position = 0;

                dataSet.ReadXml(fileStream);

                // GetComment rewinds the stream again after ReadXml; the result is kept for
                // GetUpdatedUsageComment when the collection is saved.
                initialComment = GetComment(fileStream);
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
            CollectionLogger.Instance.Log("Attempt to upload collection file into sharepoint", collectionFile, ReportLevelType.Detailed);

            // Starts empty so the finally block can tell whether a temp file was written;
            // File.Exists on an empty path returns false.
            var localTempFileName = string.Empty;

            try
            {
                // The enum name is passed as the location type, and the time is compared as text,
                // so both times must come from the same ToString formatting.
                var lastWriteTimeOnSave = FileLocator.GetLastModifiedTime(collectionFile, CollectionType.sharepointcollection.ToString())
                                                     .ToString();
                
                // An empty load time skips the collision check and always uploads; otherwise the
                // remote file must still carry exactly the time text seen at load.
                if (string.IsNullOrEmpty(lastWriteTimeOnLoad) || string.Equals(lastWriteTimeOnLoad, lastWriteTimeOnSave))
                {
                    // Built from initialComment captured in BuildDataSet, not from the file
                    // currently on SharePoint.
                    var comment = GetUpdatedUsageComment(collectionFile);

                    localTempFileName = WriteTempCollectionFile(dataSet, comment);

                    // A failed upload throws IOException, which leaves this method after the
                    // finally block has run.
                    SharePointUpload(collectionFile, localTempFileName, lastWriteTimeOnLoad);
                }
                else
                {
                    // The event is raised before the exception, so its handlers run even though
                    // the save then fails.
                    RaiseCollectionModifiedAfterLoadEvent();
                    CollectionLogger.Instance.Log("Reloaded the collection file changed by other user", string.Empty, ReportLevelType.Detailed);
                    throw new CollectionMidAirCollisionException();
                }
            }
            finally
            {
                // Runs after success, collision and failure alike, so the temp file is removed in
                // each case.
                if (File.Exists(localTempFileName))
                {
                    File.Delete(localTempFileName);
                }

                // The registry value is reset to "0" whatever the outcome, including the collision
                // case.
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
            // Uses the comment read at load; if BuildDataSet has not run, initialComment is still
            // null when passed to ConstructComment. The fileName argument is not used.
            return ConstructComment(initialComment);
        }
        
        /// <summary>
        /// Moving a collection file from on server to other.
        /// </summary>
        /// <param name="destFileFullPath">Full path of the destination file</param>
        /// <param name="destinationcollectionType">Collection type of the destination</param>
        /// <returns>Boolean value indicating the success of the operation</returns>
        protected override bool MoveTo(string destFileFullPath, CollectionType destinationcollectionType)
        {
            CollectionLogger.Instance.Log("Moving the collection file:", FileName + " | " + destFileFullPath, ReportLevelType.Detailed);

            // Stays false for any destination type other than the three handled below, and when
            // the user declines an overwrite.
            var success = false;

            if (destinationcollectionType == CollectionType.standardcollection)
            {
                // GetTempFileName creates an empty file; File.Create below truncates it and fills
                // it with the downloaded content.
                var localTempFileName = Path.GetTempFileName();
                // Unlike BuildDataSet, a null stream here becomes a FileNotFoundException.
                using (var sourceStream = GetFileStream(FileName) ?? throw new FileNotFoundException(string.Format("Unable to get Collection file from Sharepoint: '{0}'", FileName)))
                {
                    using (var destinationStream = File.Create(localTempFileName))
                    {
                        // Rewinds so the whole file is copied wherever the stream's position was
                        // left.
                        sourceStream.Seek(0, SeekOrigin.Begin);
                        sourceStream.CopyTo(destinationStream);
                    }
                }

                if (File.Exists(destFileFullPath))
                {
                    // The existing local file is replaced only on Yes; on No the method returns
                    // false and the SharePoint source is kept.
                    if (CustomMessageBox.Show("A Collection file with the given name already exists. Do you want to overwrite?", 
                        System.Windows.MessageBoxButton.YesNo, "ValvaRo", MessageBoxIcon.Question))
                    {
                        // File.Move does not overwrite an existing file, so the old one is deleted
                        // first.
                        File.Delete(destFileFullPath);

                        File.Move(localTempFileName, destFileFullPath);

                        success = true;
                    }
                }
                else
                {
                    File.Move(localTempFileName, destFileFullPath);
                    
                    success = true;
                }
            }
            else if (destinationcollectionType == CollectionType.viewpointcollection)
            {
                var localTempFileName = Path.GetTempFileName();
                using (var sourceStream = GetFileStream(FileName) ?? throw new FileNotFoundException(string.Format("Unable to get Collection file from Sharepoint: '{0}'", FileName)))
                {
                    using (var destinationStream = File.Create(localTempFileName))
                    {
                        sourceStream.Seek(0, SeekOrigin.Begin);
                        sourceStream.CopyTo(destinationStream);
                    }
                }

                // Example: "Lib/Team/c.xml" splits into folder "Lib/Team" and name "c.xml"; a path
                // with no separator gives index -1 and Substring throws.
                var delimiters = new[] { '/', '\\' };
                var lastIndex = destFileFullPath.LastIndexOfAny(delimiters);

                var destinationFolder = destFileFullPath.Substring(0, lastIndex);
                var destinationFilename = destFileFullPath.Substring(lastIndex + 1);

                // Success is not taken from this call; it is decided by looking the item up
                // afterwards.
                global::ValvaRo.Viewpoint.Uploader.Upload(destinationFolder, localTempFileName, destinationFilename, true);

                CollectionLogger.Instance.Log("Upload into viewpoint: for moving the collection file: ", string.Empty, ReportLevelType.Detailed);

                // The move counts as done only when the item can be found in the destination
                // folder after the upload.
                if (new global::ValvaRo.Viewpoint.SearchUtilities.ViewpointManager(new global::ValvaRo.Viewpoint.SearchUtilities.ViewpointAdapter(destinationFolder)).GetViewPointItem(destinationFolder, destinationFilename) != null)
                {
                    success = true;
                }
            }
            else if (destinationcollectionType == CollectionType.sharepointcollection)
            {
                var localTempFileName = Path.GetTempFileName();
                using (var sourceStream = GetFileStream(FileName) ?? throw new FileNotFoundException(string.Format("Unable to get Collection file from Sharepoint: '{0}'", FileName)))
                {
                    using (var destinationStream = File.Create(localTempFileName))
                    {
                        sourceStream.Seek(0, SeekOrigin.Begin);
                        sourceStream.CopyTo(destinationStream);
                    }
                }

                var searchDictionary = new Dictionary<string, string>();
                var delimiters = new[] { '/', '\\' };
                var lastIndex = destFileFullPath.LastIndexOfAny(delimiters);

                var destinationFolder = destFileFullPath.Substring(0, lastIndex);
                var destinationFilename = destFileFullPath.Substring(lastIndex + 1);

                // Here success is the upload call's own Boolean result.
                success = Uploader.Upload(destinationFolder, localTempFileName, destinationFilename, searchDictionary);
                CollectionLogger.Instance.Log("Upload into sharepoint: for moving the collection file: " + (success ? "Success" : "Failed"), string.Empty, ReportLevelType.Detailed);
            }

            // The source is removed only after the destination is in place, so a failed copy
            // leaves the original where it was.
            if (success)
            {
                CollectionLogger.Instance.Log("Deleting the moved collection file", FileName, ReportLevelType.Detailed);
                
                var delimiters = new[] { '/', '\\' };
                var lastIndex = FileName.LastIndexOfAny(delimiters);

                var sourceFolder = FileName.Substring(0, lastIndex);
                var sourceFilename = FileName.Substring(lastIndex + 1);

                // The result now reflects the delete too, so a successful copy whose source delete
                // fails returns false.
                success = Uploader.DeleteItem(sourceFolder, sourceFilename);
                CollectionLogger.Instance.Log("Delete from sharepoint: for moving the collection file: " + (success ? "Success" : "Failed"), string.Empty, ReportLevelType.Detailed);
            }

            return success;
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

                // Opened writable; OpenSubKey returns null when the key is missing, so nothing is
                // created. The value name is the full collection path and the value is the string
                // "0".
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(collectionSubKey, true);

                if (registryKey != null)
                {
                    registryKey.SetValue(fileName, "0");
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so a registry problem does not fail the save
                // this runs after.
                CollectionLogger.Instance.Log("Error in updating collection read time registry: " + fileName, exception, ReportLevelType.Error);
            }            
        }

        /// <summary>
        /// Retrieves Comment value in the given collection file
        /// </summary>
        /// <param name="stream">collection file stream</param>
        /// <returns>Comment</returns>
        private string GetComment(Stream stream)
        {
            // The stream arrives already read by ReadXml; rewinding lets the reader start at the
            // document's beginning.
            if (stream.Position != 0)
                stream.Position = 0;
            
            var comment = string.Empty;
            var reader = new XmlTextReader(stream);
            // With no resolver, external entities and DTDs are not fetched while scanning.
            reader.XmlResolver = null;

            reader.MoveToFirstAttribute();

            // Stops at the first comment node found; returns an empty string when the document has
            // none.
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
        /// To upload sharepoint document
        /// </summary>
        /// <param name="collectionFile">full path of the collection file</param>
        /// <param name="localTempFile">full path of the temporary file</param>
        /// <param name="lastWriteTimeOnLoad">file update time in sharepoint during load</param>
        private void SharePointUpload(string collectionFile, string localTempFile, string lastWriteTimeOnLoad)
        {
            var searchDictionary = new Dictionary<string, string>();
            var delimiters = new[] { '/', '\\' };
            var lastIndex = collectionFile.LastIndexOfAny(delimiters);

            var sharePointFolder = collectionFile.Substring(0, lastIndex);
            var sharePointFilename = collectionFile.Substring(lastIndex + 1);

            var success = Uploader.Upload(sharePointFolder, localTempFile, sharePointFilename, searchDictionary);

            CollectionLogger.Instance.Log("Upload into sharepoint:  in retrieving the file: " + (success ? "Success" : "Failed"), sharePointFilename, ReportLevelType.Detailed);
            // A failed upload becomes an IOException, which WriteCollectionFile lets propagate.
            if (!success)
            {
                throw new IOException(string.Format("Unable to save Collection file to Sharepoint: '{0}'", collectionFile));
            }
        }

        /// <summary>
        /// To get the collection file from sharepoint and returns filestream
        /// </summary>
        /// <param name="fileName">full path of the collection file</param>
        /// <returns>File stream of the collection file</returns>
        private Stream GetFileStream(string fileName)
        {
            try
            {
                // A path without '/' or '\' makes Substring throw; the catch below turns that into
                // a logged error and a null return.
                var delimiters = new[] { '/', '\\' };
                var lastIndex = fileName.LastIndexOfAny(delimiters);
                var spFolder = fileName.Substring(0, lastIndex);
                var spFileName = fileName.Substring(lastIndex + 1);
                          
                Stream mailStream;
                // The stream comes back through an out parameter; the call's return value is not
                // checked, so mailStream alone decides the result.
                new SharePointManager().GetFileStream(spFolder, spFileName, out mailStream);
                
                return mailStream;
            }
            catch (Exception ex)
            {
                CollectionLogger.Instance.Log("Error in retrieving the file: " + fileName, ex, ReportLevelType.Error);
            }
            
            // Null signals failure; BuildDataSet and MoveTo each turn it into their own exception.
            return null;
        }

        #endregion
    }
}
