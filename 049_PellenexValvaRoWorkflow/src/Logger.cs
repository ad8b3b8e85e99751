/*
 * Accumulates the text log of a batch filing run in memory and writes it to a timestamped file.
 * Write calls append lines to a StringBuilder under a lock on that builder. Rows with invalid
 * message classes are only counted, in a dictionary guarded by its own lock, and those counts
 * become a log block when either Save overload flushes them. Setting Directory fixes the file name
 * that both saves use, so it must be set before saving. The summary and detail writers turn a
 * filing request, the view model's counters and lists of folder and file tuples into grouped
 * report sections.
 */
namespace Pellenex.ValvaRo.Workflow
{
    using Pellenex.ValvaRo.CacheFiler;
    using Pellenex.ValvaRo.Filing;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    internal class Logger
    {
        #region Fields

        /// <summary>
        /// Guarded by locking on itself; every read and write of the log text goes through that
        /// lock.
        /// </summary>
        private readonly StringBuilder contents = new StringBuilder();
        /// <summary>
        /// Maps each message class to the number of invalid rows seen with it. It is guarded by
        /// locking on itself and emptied when flushed into the text.
        /// </summary>
        private readonly Dictionary<string, int> invalidMessageClasses = new Dictionary<string, int>();
        private string _baseName;
        private string fileName;
        private string directory;

        #endregion
        #region Constructors

        public Logger(string baseName) : base()
        {
            this._baseName = baseName;
        }

        #endregion
        #region Properties

        public string Contents
        {
            get
            {
                lock (this.contents)
                {
                    return this.contents.ToString();
                }
            }
        }

        public string Directory
        {
            get
            {
                return this.directory;
            }

            set
            {
                this.directory = value;
                // Each set builds a new name from the base name and the current local time in
                // ddMMyy_HHmmss form. Base Batch in directory Logs gives Logs\Batch_ followed by
                // six date digits, an underscore, six time digits and .txt. Setting Directory
                // again therefore changes the file name.
                this.fileName = Path.Combine(this.directory, _baseName + "_" + DateTime.Now.ToString("ddMMyy_HHmmss") + ".txt");
            }
        }

        internal string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        #endregion
        #region Methods

        public void WriteLine()
        {
            this.WriteLine(String.Empty);
        }

        public void WriteBarrier()
        {
            // A barrier is a line of 80 equals signs.
            this.WriteLine(new String('=', 80));
        }


        public void WriteLine(string value)
        {
            // Each call appends the value followed by the platform newline. A null value formats
            // as an empty string, which gives a blank line.
            string line = String.Format(CultureInfo.InvariantCulture, "{0}{1}", value, Environment.NewLine);
            lock (this.contents)
            {
                this.contents.Append(line);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Cyclomatic complexity issue will be fixed up later.")]
        public void WriteHeaderSummary(FolderFilingRequest filingRequest, FolderFilerViewModel viewModel, DateTime startTime, DateTime endTime, int skippedEmailsCount, string destinationFolderPath, string logTextFilePath)
        {
            // The filing type, and for Move the delete option, must carry a DescriptionAttribute;
            // otherwise GetEnumDescription throws before anything is written.
            string filingOption = this.GetEnumDescription(filingRequest.FilingType);
            string sourceDescent = this.ConvertEnumTypeIntoDescription(true, filingRequest.InputDescentType);
            string destinationFiling = this.CreateDestinationFilingOption(filingRequest);

            WriteBarrier();
            WriteLine("Summary:");
            WriteLine();
            WriteLine("Total processed                  : " + viewModel.NumberOfItemsProcessed.ToString());
            WriteLine("Filed emails                     : " + viewModel.NumberOfItemsFiled.ToString());
            WriteLine("Multiple-occurred emails         : " + viewModel.NumberOfInvalidRows.ToString());
            WriteLine("Skipped emails                   : " + skippedEmailsCount.ToString());
            // Row exceptions and row errors are added together, so 2 exceptions and 3 errors show
            // as 5.
            WriteLine("Failed to file emails            : " + (viewModel.NumberOfRowExceptions + viewModel.NumberOfRowErrors).ToString());
            WriteLine("Source Folder(s)                 : " + string.Join(", ", viewModel.SourceFoldersList));
            WriteLine("Source Folder Option Chosen      : " + filingOption + " and " + sourceDescent);
            WriteLine("Destination Folder Path          : " + destinationFolderPath);
            WriteLine("Destination Folder Protocol      : " + viewModel.Protocol);
            WriteLine("Destination Folder Option Chosen : " + destinationFiling);
            WriteLine("Text Log file path               : " + logTextFilePath);
            // Start and end times use the current culture's default DateTime format.
            WriteLine("Batch Created                    : " + startTime.ToString());
            WriteLine("Batch Completed                  : " + endTime.ToString());
            WriteLine();
        }

        public void WriteFilingDetails(List<Tuple<string, string>> filedEmailList)
        {
            WriteBarrier();
            WriteLine("Detailed:");
            WriteLine();
            WriteLine("Filed emails:");
            WriteLine();

            this.CreateGroupedList(filedEmailList);
        }

        public void WriteSkippedFilingDetails(List<Tuple<string, string>> skippedEmailList)
        {
            WriteLine();
            WriteLine("Items skipped (File already exists in destination folder):");
            WriteLine();

            this.CreateGroupedList(skippedEmailList);
        }

        public void WriteRetryFilingDetails(List<Tuple<string, string>> retryEmailList)
        {
            WriteLine();
            WriteLine("Filing retries:");
            WriteLine();

            // Retry lines report each group's size as a retry count rather than as occurrences.
            this.CreateGroupedList(retryEmailList, true);
        }

        public void WriteErrorFilingDetails(List<Tuple<string, string, string>> errorEmailList)
        {
            WriteLine();
            WriteLine("Failed to file:");
            WriteLine();

            this.CreateGroupedList(errorEmailList);
        }

        /// <summary>
        /// Groups identical folder-and-file pairs and writes one line per pair with how often it
        /// appeared. An empty list writes None instead.
        /// </summary>
        private void CreateGroupedList(List<Tuple<string, string>> emailList, bool isRetry = false)
        {
            if (!emailList.Any())
            {
                WriteLine("None");
            }
            else
            {
                // Groups come out in order of first appearance. For example, (A, x), (B, y), (A,
                // x) gives "(A) x - 2 occurrences." followed by "(B) y - 1 occurrences.".
                var groupByEmailList = from str in emailList
                                       group str by new { str.Item1, str.Item2 } into emailGroup
                                       select new
                                       {
                                           FolderName = emailGroup.Key.Item1,
                                           FileName = emailGroup.First().Item2,
                                           Count = emailGroup.Count()
                                       };
                if (isRetry)
                {
                    foreach (var email in groupByEmailList)
                    {
                        WriteLine(string.Format("({0}) {1} - Retry times ({2})", email.FolderName, email.FileName, email.Count));
                    }
                }
                else
                {
                    foreach (var email in groupByEmailList)
                    {
                        WriteLine(string.Format("({0}) {1} - {2} occurrences.", email.FolderName, email.FileName, email.Count));
                    }
                }
            }
        }

        /// <summary>
        /// Failure overload: Item1 is the folder, Item2 the file and Item3 the error message.
        /// </summary>
        private void CreateGroupedList(List<Tuple<string, string, string>> emailList)
        {
            if (!emailList.Any())
            {
                WriteLine("None");
            }
            else
            {
                // Grouping is by folder and error message, not by file, so different files failing
                // with the same message in one folder merge into one line that names only the
                // first file. For example, (A, x, E), (A, y, E) gives "(A) x - 2 occurrences -
                // (E)".
                var groupByEmailList = from str in emailList
                                       group str by new { str.Item1, str.Item3 } into emailGroup
                                       select new
                                       {
                                           FolderName = emailGroup.Key.Item1,
                                           FileName = emailGroup.First().Item2,
                                           ErrorMessage = emailGroup.First().Item3,
                                           Count = emailGroup.Count()
                                       };
                foreach (var email in groupByEmailList)
                {
                    WriteLine(string.Format("({0}) {1} - {2} occurrences - ({3})", email.FolderName, email.FileName, email.Count, email.ErrorMessage));
                }
            }
        }

        /// <summary>
        /// Invalid rows add nothing to the text right away. They are tallied per message class and
        /// written as one block when the log is saved.
        /// </summary>
        public void WriteLineRowInvalid(RowEventArgs e)
        {
            var row = e.Row;

            // A row with no message class is counted under an empty key, since a null key fails.
            string messageClass = row["MessageClass"];
            if (messageClass == null) messageClass = String.Empty;

            lock (this.invalidMessageClasses)
            {
                if (this.invalidMessageClasses.ContainsKey(messageClass))
                {
                    this.invalidMessageClasses[messageClass]++;
                }
                else
                {
                    this.invalidMessageClasses.Add(messageClass, 1);
                }
            }
        }

        /// <summary>
        /// Logs the folder name, then the message, type and stack trace of a folder-level failure;
        /// for an inner exception only its type is written.
        /// </summary>
        public void WriteLineFolderException(FolderExceptionEventArgs e)
        {
            var folder = e.Folder;
            var error = e.Error;
            var folderName = folder.Name;

            this.WriteLine();
            this.WriteBarrier();
            this.WriteLine("*** Folder Exception **");
            this.WriteLine("Name: " + folderName);
            this.WriteLine();
            this.WriteLine("Exception message: " + error.Message);
            this.WriteLine();
            this.WriteLine("Exception type: " + error.GetType().FullName);

            if (error.InnerException != null) this.WriteLine("Inner exception type: " + error.InnerException.GetType().FullName);

            this.WriteLine("Call stack:");
            this.WriteLine(error.StackTrace);
            this.WriteBarrier();
        }

        /// <summary>
        /// Logs a row failure under the row's Subject with the exception's message, type and stack
        /// trace, followed by the same three for the inner exception when there is one.
        /// </summary>
        public void WriteLineRowException(RowExceptionEventArgs e)
        {
            var row = e.Row;
            var error = e.Error;
            string subject = row["Subject"];

            this.WriteLine();
            this.WriteBarrier();
            this.WriteLine("*** Row Exception **");
            this.WriteLine("Subject: " + subject);
            this.WriteLine();
            this.WriteLine("Exception message: " + error.Message);
            this.WriteLine();
            this.WriteLine("Exception type: " + error.GetType().FullName);
            this.WriteLine("Exception call stack:");
            this.WriteLine(error.StackTrace);

            var innerError = error.InnerException;
            if (innerError != null)
            {
                this.WriteLine("Inner exception message: " + innerError.Message);
                this.WriteLine();
                this.WriteLine("Inner exception type: " + innerError.GetType().FullName);
                this.WriteLine("Inner exception call stack:");
                this.WriteLine(innerError.StackTrace);
            }

            this.WriteBarrier();
        }

        /// <summary>
        /// Row errors carry a message but no exception, so only the subject and the message are
        /// written.
        /// </summary>
        public void WriteLineRowError(RowErrorEventArgs e)
        {
            var row = e.Row;
            string message = e.Message;
            string subject = row["Subject"];

            this.WriteLine();
            this.WriteBarrier();
            this.WriteLine("*** Row Error **");
            this.WriteLine("Subject: " + subject);
            this.WriteLine();
            this.WriteLine("Error message: " + message);
            this.WriteLine();
            this.WriteBarrier();
        }

        /// <summary>
        /// Empties both the text and the pending message-class counts; the two locks are taken one
        /// after the other, never together.
        /// </summary>
        public void Clear()
        {
            lock (this.contents)
            {
                this.contents.Length = 0;
            }

            lock (this.invalidMessageClasses)
            {
                this.invalidMessageClasses.Clear();
            }
        }

        /// <summary>
        /// Flushes the counts first so they reach the file, then creates the folder for FileName if
        /// needed and writes the whole text, replacing any existing file of that name.
        /// </summary>
        public void Save()
        {
            this.FlushInvalidMessageClasses();
            this.VerifyDirectory();

            lock (this.contents)
            {
                File.WriteAllText(this.FileName, this.contents.ToString());
            }
        }

        /// <summary>
        /// Writes the log to the local file, uploads it to the target location, and always deletes
        /// the local file afterwards, even if the upload throws. Like Save(), it flushes the
        /// message-class counts first.
        /// </summary>
        public void Save(string targetFolderPath, string protocol)
        {
            try
            {
                this.FlushInvalidMessageClasses();
                lock (this.contents)
                {
                    File.WriteAllText(this.FileName, this.contents.ToString());
                }

                // The upload is given the local file's name, so the target receives the same
                // timestamped name.
                var tempFilename = Path.GetFileName(this.FileName);
                var cachedFile = this.FileName;
                // A new Processor is created for each save, and it uploads the file just written
                // at FileName.
                var cacheFiler = new Processor();
                cacheFiler.Upload(cachedFile, targetFolderPath, tempFilename, protocol, false, String.Empty);
            }
            finally
            {
                File.Delete(this.FileName);
            }
        }

        #endregion
        #region Private methods

        private void VerifyDirectory()
        {
            // Creates the directory that holds FileName, including any missing parent directories;
            // an existing directory is left as it is.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(this.FileName));
        }

        /// <summary>
        /// Holds the count lock while WriteLine takes the contents lock, so the lock order is
        /// counts first, then contents. Clearing the dictionary afterwards stops a second save from
        /// repeating the block.
        /// </summary>
        private void FlushInvalidMessageClasses()
        {
            lock (this.invalidMessageClasses)
            {
                if (this.invalidMessageClasses.Count > 0)
                {
                    this.WriteLine();
                    this.WriteBarrier();
                    this.WriteLine("Skipped invalid message classes :");

                    foreach (var messageClass in this.invalidMessageClasses)
                    {
                        this.WriteLine(String.Format(CultureInfo.InvariantCulture, "MessageClass : {0} -> Count : {1}", messageClass.Key, messageClass.Value));
                    }

                    this.invalidMessageClasses.Clear();
                    this.WriteBarrier();
                }
            }
        }

        private string GetEnumDescription(System.Enum enumValue)
        {
            // Finds the enum member's field by its name and reads that field's
            // DescriptionAttribute; a member without one throws ArgumentException.
            DescriptionAttribute attribute = Attribute.GetCustomAttribute(enumValue.GetType().GetField(enumValue.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute;

            if (attribute != null)
            {
                return attribute.Description;
            }
            else
            {
                throw new ArgumentException("Item not found.", "enumValue");
            }
        }

        /// <summary>
        /// When isSource is true, the wording describes which folders are read; otherwise it
        /// describes how destination folders are laid out. Any value other than FileCurrent gets
        /// the second phrase.
        /// </summary>
        private string ConvertEnumTypeIntoDescription(bool isSource, FolderDescentType enumValue)
        {
            var replyValue = string.Empty;

            if (isSource)
            {
                replyValue = (enumValue == FolderDescentType.FileCurrent) ? "File just this folder" : "File this folder and sub-folders";
            }
            else
            {
                replyValue = (enumValue == FolderDescentType.FileCurrent) ? "Flatten to a single folder" : "Duplicate folder hierarchy";
            }
            return replyValue;
        }

        /// <summary>
        /// Builds the destination option text from the filing type and the input descent. Any
        /// combination outside the four listed below leaves the text empty.
        /// </summary>
        private string CreateDestinationFilingOption(FolderFilingRequest filingRequest)
        {
            var replyValue = string.Empty;
            var inputDesType = filingRequest.InputDescentType;
            var outputDesType = filingRequest.OutputDescentType;
            var fileType = filingRequest.FilingType;
            var rowDeleteType = filingRequest.RowDeleteType;

            // The number of ways to execute:
            // (1) FolderFilingType.Copy - FolderDescentType.FileCurrent : No other choices are requried.
            // (2) FolderFilingType.Copy - FolderDescentType.FileCurrentAndSubFolder : Need to provide choice for destination folder(s).
            // (3) FolderFilingType.Move - FolderDescentType.FileCurrent : Need to provide choice for item deletion.
            // (4) FolderFilingType.Move - FolderDescentType.FileCurrentAndSubFolder : Need to provide choices for both.

            if (fileType == FolderFilingType.Copy && inputDesType == FolderDescentType.FileCurrent)
            {
                replyValue = "No choice required";
            }
            else if (fileType == FolderFilingType.Copy && inputDesType == FolderDescentType.FileCurrentAndSubFolder)
            {
                replyValue = ConvertEnumTypeIntoDescription(false, outputDesType);
            }
            else if (fileType == FolderFilingType.Move && inputDesType == FolderDescentType.FileCurrent)
            {
                replyValue = this.GetEnumDescription(rowDeleteType);
            }
            else if (fileType == FolderFilingType.Move && inputDesType == FolderDescentType.FileCurrentAndSubFolder)
            {
                var deleteOption = this.GetEnumDescription(rowDeleteType);
                var choiceOption = ConvertEnumTypeIntoDescription(false, outputDesType);
                // Both descriptions are joined, so a delete description D with a duplicated
                // hierarchy gives "D and Duplicate folder hierarchy".
                replyValue = deleteOption + " and " + choiceOption;
            }

            return replyValue;
        }

        #endregion
    }
}
