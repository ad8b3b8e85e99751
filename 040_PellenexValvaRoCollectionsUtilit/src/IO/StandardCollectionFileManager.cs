/*
 * Loads, saves and moves a collection file stored at a file-system path. Loading validates the
 * file against the schema before reading it into the inherited dataSet. Saving checks that the
 * file's last-modified time still matches the one recorded at load. It then writes a temp file
 * with the updated comment, copies it beside the target as "<name>.tmp", rechecks the time and
 * validates the copy. Only then does it copy or move the copy over the target, retrying deletes
 * and moves that fail with IOException. Moving renames the file locally, or uploads it to
 * SharePoint or Viewpoint and deletes the local file on success.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml;
using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Collections.Utilities.Properties;
using ValvaRo.SharePoint.REST;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System.Collections.Generic;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
    public class StandardCollectionFileManager : CollectionFileManager
    {
        #region Constructor

        /// <summary>
        /// Instantiates a new instance of StandardCollectionFileManager
        /// </summary>
        /// <param name="fileName">Full file path</param>
        /// <param name="collectionType">Collection type</param>
        public StandardCollectionFileManager(string fileName, CollectionType collectionType)
            : base(fileName, collectionType)
        {
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Builds dataset for the given file
        /// </summary>
        protected override void BuildDataSet()
        {
            // dataSet is replaced before validation, so a failed validation leaves it holding only
            // what GetSchema returned.
            dataSet = GetSchema();
            var validator = new XmlValidator(PathLocator.SchemaFile);
            // Validation and ReadXml each open the file by path, so it is read twice.
            validator.Validate(FileName);

            if (validator.ErrorCount > 0)
            {
                throw new FormatException(string.Format("Invalid Collection file, unable to open: '{0}'", FileName));
            }

            dataSet.ReadXml(FileName);
        }

        /// <summary>
        /// Write data into the given collection file.
        /// </summary>
        /// <param name="collectionFile">Collection File Name</param>
        /// <param name="dataSet">data</param>
        /// <param name="lastWriteTimeOnLoad">Last written time of the file when collection is loaded</param>
        protected override void WriteCollectionFile(string collectionFile, DataSet dataSet, string lastWriteTimeOnLoad)
        {
            CollectionLogger.Instance.Log("Attempt to write collection file", collectionFile, ReportLevelType.Detailed);
            
            // The location type here is the literal "standard"; times are compared as text, so
            // both must come from the same ToString formatting.
            var lastWriteTimeOnSave = FileLocator.GetLastModifiedTime(collectionFile, "standard")
                                                 .ToString();
            
            // An empty load time skips the check and goes straight to writing.
            if (string.IsNullOrEmpty(lastWriteTimeOnLoad) || string.Equals(lastWriteTimeOnLoad, lastWriteTimeOnSave))
            {
                // WriteCollectionFiles repeats the time check in SafeCollectionCopy after the temp
                // file has been written.
                WriteCollectionFiles(collectionFile, dataSet, lastWriteTimeOnLoad);
            }
            else
            {
                // Unlike the same branch in SafeCollectionCopy, this one throws without writing a
                // log entry.
                RaiseCollectionModifiedAfterLoadEvent();
                throw new CollectionMidAirCollisionException();
            }
        }

        /// <summary>
        /// Adds data usage comment into the comment.
        /// </summary>
        /// <param name="fileName">Collection File Name</param>
        /// <returns>Updated comment</returns>
        protected override string GetUpdatedUsageComment(string fileName)
        {
            var comment = string.Empty;

            // The comment comes from the file currently on disk, not from the load; a missing file
            // gives an empty starting comment.
            if (File.Exists(fileName))
            {
                comment = GetComment(fileName);
            }
            
            comment = ConstructComment(comment);
            return comment;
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

            // Stays false for destination types not handled below and when the user declines an
            // overwrite.
            var success = false;

            if (destinationcollectionType == CollectionType.standardcollection)
            { 
                if (File.Exists(destFileFullPath))
                {
                    // The existing file is replaced only on Yes; on No the source stays where it
                    // is and false is returned.
                    if (CustomMessageBox.Show("A Collection file with the given name already exists. Do you want to overwrite?",
                        System.Windows.MessageBoxButton.YesNo, "ValvaRo", MessageBoxIcon.Question))
                    {
                        // File.Move does not overwrite, so the destination is deleted first; the
                        // move itself removes the source.
                        File.Delete(destFileFullPath);
                        File.Move(FileName, destFileFullPath);
                        success = true;
                    }
                }
                else
                {
                    File.Move(FileName, destFileFullPath);
                    success = true;
                }
            }
            else if (destinationcollectionType == CollectionType.sharepointcollection)
            {
                var searchDictionary = new Dictionary<string, string>();
                var delimiters = new[] { '/', '\\' };
                // Example: "Lib/Team/c.xml" splits into folder "Lib/Team" and name "c.xml"; with
                // no separator the index is -1 and Substring throws.
                var lastIndex = destFileFullPath.LastIndexOfAny(delimiters);

                var destinationFolder = destFileFullPath.Substring(0, lastIndex);
                var destinationFilename = destFileFullPath.Substring(lastIndex + 1);

                // The local file is uploaded directly under the destination name, with no temp
                // copy.
                success = Uploader.Upload(destinationFolder, FileName, destinationFilename, searchDictionary);
                CollectionLogger.Instance.Log("Upload into sharepoint: for moving the collection file: " + (success ? "Success" : "Failed"), string.Empty, ReportLevelType.Detailed);

                // The local file is deleted only after a successful upload, so a failed upload
                // keeps it.
                if (success)
                {
                    CollectionLogger.Instance.Log("Deleting the moved collection file", FileName, ReportLevelType.Detailed);
                    File.Delete(FileName);
                }
            }
            else if (destinationcollectionType == CollectionType.viewpointcollection)
            {
                var delimiters = new[] { '/', '\\' };
                var lastIndex = destFileFullPath.LastIndexOfAny(delimiters);

                var destinationFolder = destFileFullPath.Substring(0, lastIndex);
                var destinationFilename = destFileFullPath.Substring(lastIndex + 1);

                // The upload's result is not used; success depends on the lookup below.
                global::ValvaRo.Viewpoint.Uploader.Upload(destinationFolder, FileName, destinationFilename, true);

                CollectionLogger.Instance.Log("Upload into viewpoint: for moving the collection file: ", string.Empty, ReportLevelType.Detailed);
                
                // The local file is deleted only when the uploaded item can be found in the
                // destination folder.
                if (new global::ValvaRo.Viewpoint.SearchUtilities.ViewpointManager(new global::ValvaRo.Viewpoint.SearchUtilities.ViewpointAdapter(destinationFolder)).GetViewPointItem(destinationFolder, destinationFilename) != null)
                {
                    success = true;
                    CollectionLogger.Instance.Log("Deleting the moved collection file", FileName, ReportLevelType.Detailed);
                    File.Delete(FileName);
                }
            }

            return success;
        }

        /// <summary>
        /// Retrieves Comment value in the given collection file
        /// </summary>
        /// <param name="fileName">collection file</param>
        /// <returns>Comment</returns>
        private string GetComment(string fileName)
        {
            var comment = string.Empty;
            // Opens the file by path; the reader is closed before returning.
            var reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;

            reader.MoveToFirstAttribute();

            // Stops at the first comment node; returns an empty string when the file has none.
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
        /// Write data into the given collection file.
        /// </summary>
        /// <param name="collectionFile">Collection File Name</param>
        /// <param name="dataSet">data</param>
        /// <param name="lastWriteTimeOnLoad">Last written time of the file when collection is loaded</param>
        private void WriteCollectionFiles(string collectionFile, DataSet dataSet, string lastWriteTimeOnLoad)
        {
            try
            {
                // The comment is read from the existing target file before the temp file is
                // written.
                var comment = GetUpdatedUsageComment(collectionFile);
                var localTempFileName = WriteTempCollectionFile(dataSet, comment);
                
                CollectionLogger.Instance.Log("Created a local temporary collection file", localTempFileName, ReportLevelType.Detailed);
                
                // May throw CollectionMidAirCollisionException or ValidationFailedException; these
                // are logged below as errors and rethrown unchanged.
                SafeCollectionCopy(collectionFile, localTempFileName, lastWriteTimeOnLoad);
            }
            catch (Exception ex)
            {
                CollectionLogger.Instance.Log("Unknown exception occurred while writing collection file", ex, ReportLevelType.Error);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Validates the collection file written to the disk
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>return true if validation is successful, otherwise false</returns>
        private bool ValidateFile(string fileName)
        {
            var isValidFile = false;

            var validator = new XmlValidator(PathLocator.SchemaFile);
            validator.Validate(fileName);

            // A file counts as valid only when the validator reports no errors at all.
            if (validator.ErrorCount <= 0)
            {
                isValidFile = true;
            }

            return isValidFile;
        }

        /// <summary>
        /// Copies the temporary file to intermediate file and then to main collection file
        /// </summary>
        /// <param name="collectionFile">collection file</param>
        /// <param name="localTempFile">Temporary file</param>
        /// <param name="lastWriteTimeOnLoad">file update time during load</param>
        private void SafeCollectionCopy(string collectionFile, string localTempFile, string lastWriteTimeOnLoad)
        {
            // Example: "Coll\a.xml" gets the intermediate "Coll\a.xml.tmp"; it sits in the
            // target's folder, so the final move stays on the same volume.
            var intermediateCollectionFile = collectionFile + ".tmp";

            CollectionLogger.Instance.Log("Move local temporary collection file to intermediate collection file", intermediateCollectionFile, ReportLevelType.Detailed);
            
            // Overwrite is set, so a ".tmp" left behind by an earlier save is replaced.
            File.Copy(localTempFile, intermediateCollectionFile, true);

            try
            {
                // The time is checked again here, after the temp files are written, so a change
                // made by another writer in between still aborts the save.
                var lastWriteTimeOnSave = FileLocator.GetLastModifiedTime(collectionFile, "standard").ToString();

                if (string.IsNullOrEmpty(lastWriteTimeOnLoad) || string.Equals(lastWriteTimeOnLoad, lastWriteTimeOnSave))
                {
                    CollectionLogger.Instance.Log("Moving intermediate collection file to main collection file", intermediateCollectionFile, ReportLevelType.Detailed);
                    // The intermediate copy is validated, so bad output from
                    // WriteTempCollectionFile is caught before the target is touched.
                    if (ValidateFile(intermediateCollectionFile))
                    {
                        // Copy mode overwrites the target in place and leaves the ".tmp" file
                        // behind; move mode deletes the target, then moves the ".tmp" file over it
                        // with retries.
                        if (UserSettings.CopyCollectionFile)
                        {
                            File.Copy(intermediateCollectionFile, collectionFile, true);
                            CollectionLogger.Instance.Log("Copied intermediate collection file to main collection file", collectionFile, ReportLevelType.Detailed);
                        }
                        else
                        {
                            // The target must be gone before MoveFile, because File.Move does not
                            // overwrite.
                            DeleteFile(collectionFile);

                            MoveFile(intermediateCollectionFile, collectionFile);
                            CollectionLogger.Instance.Log("Moved intermediate collection file to main collection file", collectionFile, ReportLevelType.Detailed);
                        }
                    }
                    else
                    {
                        // The user is told first, then the failure is logged and thrown; the
                        // target file has not been touched at this point.
                        CustomMessageBox.Show(Resources.CollectionValidationFailedmessage, "ValvaRo", MessageBoxIcon.Question);
                        CollectionLogger.Instance.Log("Validation of the intermediate file failed", intermediateCollectionFile, ReportLevelType.Error);
                        throw new ValidationFailedException(Resources.CollectionValidationFailed);
                    }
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
                // Removes only the local temp file, on every path, including both exceptions
                // above.
                File.Delete(localTempFile);
            }
        }

        /// <summary>
        /// Moves the intermediate file to collection file after deleting the collection file
        /// </summary>
        /// <param name="intermediateCollectionFile">Temporary file</param>
        /// <param name="collectionFile">collection file</param>
        private void MoveFile(string intermediateCollectionFile, string collectionFile)
        {
            // count is incremented before each attempt, so it equals the attempt number written to
            // the log.
            var count = 0;
            // One attempt is always made, whatever the retry setting.
            var maxAttemptsAllowed = Math.Max(1, UserSettings.CollectionOverwriteRetryAttempts);

            // Example: a setting of 3 allows up to three moves 200 ms apart, and the third
            // IOException is rethrown. Exceptions other than IOException propagate at once.
            while (count < maxAttemptsAllowed)
            {
                count++;

                try
                {
                    File.Move(intermediateCollectionFile, collectionFile);
                    CollectionLogger.Instance.Log("Moved intermediate collection file to main collection file", collectionFile, ReportLevelType.Detailed);
                    break;
                }
                catch (IOException ioException) 
                {
                    CollectionLogger.Instance.Log("Moving the collection failed. Retrying again" + count.ToString(), ioException, ReportLevelType.Warning);
                    
                    if (count >= maxAttemptsAllowed)
                    {
                        throw;
                    }

                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Deletes the collection file. It will wait for the given time for the file to be deleted.
        /// </summary>
        /// <param name="collectionFile">collection file</param>
        private void DeleteFile(string collectionFile)
        {
            // A missing file counts as already deleted, so saving to a path with no file yet
            // proceeds.
            if (!File.Exists(collectionFile))
            {
                return;
            }

            try
            {
                // The first delete is tried without waiting; only an IOException leads to the
                // retry loop below.
                File.Delete(collectionFile);
                CollectionLogger.Instance.Log("Collection deleted", collectionFile, ReportLevelType.Warning);
                return;
            }
            catch (IOException ioException)
            {
                CollectionLogger.Instance.Log("Deleting the collection failed. Retrying again", ioException, ReportLevelType.Warning);
            }
            var count = 0;
            // Not clamped: with a setting of zero or less no retry runs, and the method returns
            // after the failed first delete without throwing.
            var maxAttemptsAllowed = UserSettings.CollectionOverwriteRetryAttempts;
            while (count < maxAttemptsAllowed)
            {
                count++;
                try
                {
                    // Opening with FileShare.None fails with IOException while another handle is
                    // open, so the delete runs only once the file can be held exclusively; the
                    // handle is closed at once.
                    using (new FileStream(collectionFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                    }
                    File.Delete(collectionFile);
                    CollectionLogger.Instance.Log("Collection deleted", collectionFile, ReportLevelType.Warning);
                    break;
                }
                catch (IOException ioException) 
                {
                    CollectionLogger.Instance.Log("Deleting the collection failed. Retrying again" + count.ToString(), ioException, ReportLevelType.Warning);
                    
                    if (count >= maxAttemptsAllowed)
                    {
                        throw;
                    }

                    // Example: a setting of 3 gives at most four delete attempts in all, one
                    // before the loop and three in it, with 200 ms between the retries.
                    Thread.Sleep(200);
                }
            }
        }
        #endregion
    }
}
