using Cyredor.Search;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Directory = System.IO.Directory;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// Provides logic for executing various operations against an index.
    /// </summary>
    public class IndexProcessor : AbstractStoppable, IReporter
    {
        private readonly Index index;

        /// <summary>
        /// Instantiates a new instance of the <see cref="IndexProcessor" /> type to operate on an
        /// <see cref="Index" />.
        /// </summary>
        /// <param name="index">
        /// An <see cref="Index" /> whose operations should be handled by the
        /// <see cref="IndexProcessor" />.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="index" /> is <see langword="null" />
        /// </exception>
        public IndexProcessor(Index index)
            : base(false)
        {
            // Every operation uses the index, so a null index is rejected up front instead of
            // failing later during an import.
            if (index == null)
            {
                throw new ArgumentNullException(nameof(index));
            }

            this.index = index;
        }

        #region Events

        /// <summary>
        /// Indexer for named event <see cref="BeginImportingIndex" />
        /// </summary>
        public event EventHandler<ProcessResultsEventArgs> BeginImportingIndex;

        /// <summary>
        /// Indexer for named event <see cref="EndImportingIndex" />
        /// </summary>
        public event EventHandler<ProcessResultsEventArgs> EndImportingIndex;

        /// <summary>
        /// Indexer for named event <see cref="ImportingDocument" />
        /// </summary>
        public event EventHandler<DocumentEventArgs> ImportingDocument;

        /// <summary>
        /// Indexer for named event <see cref="BeginReplacingDirectory" />
        /// </summary>
        public event EventHandler<ReplaceDirectoryEventArgs> BeginReplacingDirectory;

        /// <summary>
        /// Indexer for named event <see cref="EndReplacingDirectory" />
        /// </summary>
        public event EventHandler<ReplaceDirectoryEventArgs> EndReplacingDirectory;

        /// <summary>
        /// Indexer for named event <see cref="IndexCommitted" />
        /// </summary>
        public event EventHandler<EventArgs> IndexCommitted;

        /// <summary>
        /// Indexer for named event <see cref="Announce" />
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        #endregion

        #region Control the index as a whole

        /// <summary>
        /// Copy an index from one directory to another during upgrade.
        /// </summary>
        /// <param name="fromDirectory">A UNC path to the source index directory.</param>
        /// <param name="toDirectory">A UNC path to the target index directory.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fromDirectory" /> is <see langword="null" />, empty, or consists only of
        /// white-space characters.<br />- or -<br /><paramref name="toDirectory" /> is
        /// <see langword="null" />, empty, or consists only of white-space characters.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="fromDirectory" /> does not exist.
        /// </exception>
        public void ReplaceDirectoryOnUpgrade(string fromDirectory, string toDirectory)
        {
            // This overload is not interruptible, so the copy either completes or throws and
            // cleans up.
            ReplaceDirectoryOnUpgrade(fromDirectory, toDirectory, false);
        }

        /// <summary>
        /// Copy an index from one directory to another during upgrade.
        /// </summary>
        /// <param name="fromDirectory">A UNC path to the source index directory.</param>
        /// <param name="toDirectory">A UNC path to the target index directory.</param>
        /// <param name="interruptible">
        /// A value indicating whether the operation can be interrupted due to requests to stop. If
        /// this value is <see langword="true" />, the <paramref name="toDirectory" /> will be left
        /// in a partial state with only some of the files copied.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fromDirectory" /> is <see langword="null" />, empty, or consists only of
        /// white-space characters.<br />- or -<br /><paramref name="toDirectory" /> is
        /// <see langword="null" />, empty, or consists only of white-space characters.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="fromDirectory" /> does not exist.
        /// </exception>
        public void ReplaceDirectoryOnUpgrade(
            string fromDirectory,
            string toDirectory,
            bool interruptible)
        {
            if (string.IsNullOrWhiteSpace(fromDirectory))
            {
                throw new ArgumentNullException(nameof(fromDirectory));
            }

            // The source is checked for existence before the target, so a missing source is
            // reported even when the target argument is also invalid.
            if (Directory.Exists(fromDirectory) == false)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(fromDirectory),
                    fromDirectory,
                    "Directory does not exist");
            }

            if (string.IsNullOrWhiteSpace(toDirectory))
            {
                throw new ArgumentNullException(nameof(toDirectory));
            }

            // The begin event is raised only after all arguments are validated, so a rejected call
            // produces no events at all.
            OnBeginReplacingDirectory(fromDirectory, toDirectory);

            try
            {
                if (Directory.Exists(toDirectory))
                {
                    // The existing target is deleted before copying, because CopyDirectory refuses
                    // a target that already exists. If the copy then fails, CopyDirectory's
                    // cleanup removes the new target too. The upgrade can therefore end with no
                    // target folder at all, not the old one.
                    Directory.Delete(toDirectory, true);
                }

                CopyDirectory(fromDirectory, toDirectory, interruptible);
            }
            finally
            {
                OnEndReplacingDirectory(fromDirectory, toDirectory);
            }
        }

        /// <summary>
        /// Copy an index from one directory to another.
        /// </summary>
        /// <param name="fromDirectory">A UNC path to the source index directory.</param>
        /// <param name="toDirectory">A UNC path to the target index directory.</param>
        /// <param name="interruptible">
        /// A value indicating whether the operation can be interrupted due to requests to stop. If
        /// this value is <see langword="true" />, the <paramref name="toDirectory" /> will be left
        /// in a partial state with only some of the files copied.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fromDirectory" /> is <see langword="null" />, empty, or consists only of
        /// white-space characters.<br />- or -<br /><paramref name="toDirectory" /> is
        /// <see langword="null" />, empty, or consists only of white-space characters.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="fromDirectory" /> does not exist.
        /// </exception>
        public void ReplaceDirectory(string fromDirectory, string toDirectory, bool interruptible)
        {
            if (string.IsNullOrWhiteSpace(fromDirectory))
            {
                throw new ArgumentNullException(nameof(fromDirectory));
            }

            if (Directory.Exists(fromDirectory) == false)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(fromDirectory),
                    fromDirectory,
                    "Directory does not exist");
            }

            if (string.IsNullOrWhiteSpace(toDirectory))
            {
                throw new ArgumentNullException(nameof(toDirectory));
            }

            OnBeginReplacingDirectory(fromDirectory, toDirectory);

            try
            {
                // Unlike ReplaceDirectoryOnUpgrade, an existing target is kept untouched and
                // nothing is copied. Both replacing events are still raised, because the finally
                // block runs on this return as well.
                if (Directory.Exists(toDirectory))
                {
                    return;
                }

                CopyDirectory(fromDirectory, toDirectory, interruptible);
            }
            finally
            {
                OnEndReplacingDirectory(fromDirectory, toDirectory);
            }
        }

        /// <summary>
        /// Copy an index from one directory to another.
        /// </summary>
        /// <param name="fromDirectory">A UNC path to the source index directory.</param>
        /// <param name="toDirectory">A UNC path to the target index directory.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fromDirectory" /> is <see langword="null" />, empty, or consists only of
        /// white-space characters.<br />- or -<br /><paramref name="toDirectory" /> is
        /// <see langword="null" />, empty, or consists only of white-space characters.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="fromDirectory" /> does not exist.<br />- or -
        /// <paramref name="toDirectory" /> already exists.
        /// </exception>
        public void CopyDirectory(string fromDirectory, string toDirectory)
        {
            // This overload is not interruptible, so a successful return means every top-level
            // source file was copied.
            CopyDirectory(fromDirectory, toDirectory, false);
        }

        /// <summary>
        /// Copy an index from one directory to another.
        /// </summary>
        /// <param name="fromDirectory">A UNC path to the source index directory.</param>
        /// <param name="toDirectory">A UNC path to the target index directory.</param>
        /// <param name="interruptible">
        /// A value indicating whether the operation can be interrupted due to requests to stop. If
        /// this value is <see langword="true" />, the <paramref name="toDirectory" /> will be left
        /// in a partial state with only some of the files copied.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fromDirectory" /> is <see langword="null" />, empty, or consists only of
        /// white-space characters.<br />- or -<br /><paramref name="toDirectory" /> is
        /// <see langword="null" />, empty, or consists only of white-space characters.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="fromDirectory" /> does not exist.<br />- or -
        /// <paramref name="toDirectory" /> already exists.
        /// </exception>
        public void CopyDirectory(string fromDirectory, string toDirectory, bool interruptible)
        {
            if (string.IsNullOrWhiteSpace(fromDirectory))
            {
                throw new ArgumentNullException(nameof(fromDirectory));
            }

            if (Directory.Exists(fromDirectory) == false)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(fromDirectory),
                    fromDirectory,
                    "Directory does not exist");
            }

            if (string.IsNullOrWhiteSpace(toDirectory))
            {
                throw new ArgumentNullException(nameof(toDirectory));
            }

            // The target must not exist. The catch below relies on this, because deleting the
            // target there would otherwise remove folders that existed before the copy.
            if (Directory.Exists(toDirectory))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(toDirectory),
                    toDirectory,
                    "Directory cannot exist");
            }

            try
            {
                Directory.CreateDirectory(toDirectory);

                // Only files directly in the source folder are copied; subfolders are not.
                // File.Copy without overwrite would throw on a duplicate name, but the new target
                // starts empty.
                foreach (string file in Directory.EnumerateFiles(fromDirectory))
                {
                    // Only interruptible copies check Finish. When stopped, the loop just breaks
                    // without throwing, so the catch below does not run. The partly filled target
                    // stays on disk, as the interruptible parameter documents.
                    if (interruptible && Finish)
                    {
                        break;
                    }

                    string fileName = Path.GetFileName(file);
                    string targetPath = Path.Combine(toDirectory, fileName);
                    File.Copy(file, targetPath);
                }
            }
            catch
            {
                if (Directory.Exists(toDirectory))
                {
                    Directory.Delete(toDirectory, true);
                }

                throw;
            }
        }

        /// <summary>
        /// Import documents from an existing index from disk in to the currently managed index.
        /// </summary>
        /// <param name="sourceIndex">The path to the index on disk.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sourceIndex" /> is <see langword="null" />, empty, or consists only of
        /// white-space characters.
        /// </exception>
        public void Import(string sourceIndex)
        {
            if (string.IsNullOrWhiteSpace(sourceIndex))
            {
                throw new ArgumentNullException(nameof(sourceIndex));
            }

            // The source reader is read-only, so importing never changes the source index.
            using (var source = Lucene.Net.Store.FSDirectory.Open(new DirectoryInfo(sourceIndex)))
            using (IndexReader reader = DirectoryReader.Open(source))
            using (Writer writer = index.BuildIndexWriter())
            {
                var searcher = new Lucene.Net.Search.IndexSearcher(reader);
                // Every document in the source is a candidate. Filtering happens per document in
                // IsDocumentValid.
                var query = new Lucene.Net.Search.MatchAllDocsQuery();
                Lucene.Net.Search.TopDocs hits = Searcher.ExecuteQuery(searcher, null, query);

                try
                {
                    ProcessHits(reader, writer, hits);
                }
                catch (Exception exception)
                {
                    OnAnnounce(new Report(
                        ReportLevelType.Warning,
                        this,
                        PrivacyLevelType.ClientIdentifiableInformation,
                        exception.Message,
                        exception.StackTrace));

                    throw;
                }
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// A hook for notifying subscribers that they should prepare to display document
        /// information.
        /// </summary>
        /// <param name="totalHits">The total number of hits.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="totalHits" /> must not be negative.
        /// </exception>
        protected void OnBeginImportingIndex(int totalHits)
        {
            // Validation comes before the announcement, so a negative count produces neither a
            // report nor an event.
            if (totalHits < 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(totalHits),
                    totalHits,
                    "Total number of hits must not be negative");
            }

            // The count is formatted with the invariant culture so the report text does not vary
            // with the machine's locale.
            OnAnnounce(new Report(
                this,
                PrivacyLevelType.ClientIdentifiableInformation,
                "Message import beginning",
                totalHits.ToString(CultureInfo.InvariantCulture)));

            BeginImportingIndex?.Invoke(this, new ProcessResultsEventArgs(totalHits));
        }

        /// <summary>
        /// A hook for notifying subscribers that certain documents were discovered that matched the
        /// specified conditions.
        /// </summary>
        /// <param name="totalHits">
        /// The number of documents that matched the specified conditions and prompted the raising
        /// of this event.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="totalHits" /> must not be negative.
        /// </exception>
        protected void OnEndImportingIndex(int totalHits)
        {
            // Like the begin hook, this rejects a negative count before announcing anything.
            if (totalHits < 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(totalHits),
                    totalHits,
                    "Total number of hits must not be negative");
            }

            OnAnnounce(new Report(this, "Message import finished"));

            EndImportingIndex?.Invoke(this, new ProcessResultsEventArgs(totalHits));
        }

        /// <summary>
        /// A hook for notifying subscribers that a certain document is currently re-indexing.
        /// </summary>
        /// <param name="document">The document that is re-indexing.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="document" /> is <see langword="null" />.
        /// </exception>
        protected void OnImportingDocument(Metadata document)
        {
            // Event arguments are never built around a null document.
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            ImportingDocument?.Invoke(this, new DocumentEventArgs(document));
        }

        /// <summary>
        /// A hook for notifying subscribers that a directory is beginning replacement with
        /// <paramref name="destination" /> now containing everything in <paramref name="source" />.
        /// </summary>
        /// <param name="source">The directory that will be moved.</param>
        /// <param name="destination">The resultant directory.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source" /> is <see langword="null" />, empty, or made of white-space
        /// characters.<br />- or -<br /><paramref name="destination" /> is <see langword="null" />,
        /// empty, or made of white-space characters.
        /// </exception>
        protected void OnBeginReplacingDirectory(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentNullException(nameof(destination));
            }

            BeginReplacingDirectory?.Invoke(
                this,
                new ReplaceDirectoryEventArgs(source, destination));
        }

        /// <summary>
        /// A hook for notifying subscribers that a directory has finished replacing with
        /// <paramref name="destination" /> now containing everything in <paramref name="source" />.
        /// </summary>
        /// <param name="source">The directory that was moved.</param>
        /// <param name="destination">The resultant directory.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source" /> is <see langword="null" />, empty, or made of white-space
        /// characters.<br />- or -<br /><paramref name="destination" /> is <see langword="null" />,
        /// empty, or made of white-space characters.
        /// </exception>
        protected void OnEndReplacingDirectory(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentNullException(nameof(destination));
            }

            EndReplacingDirectory?.Invoke(this, new ReplaceDirectoryEventArgs(source, destination));
        }

        /// <summary>
        /// A hook for notifying subscribers that an index has been committed.
        /// </summary>
        protected void OnIndexCommitted()
        {
            IndexCommitted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A hook for notifying subscribers of a report.
        /// </summary>
        /// <param name="message">The report.</param>
        protected void OnAnnounce(Report message)
        {
            // With no subscribers, reports are silently dropped.
            Announce?.Invoke(this, new ReportEventArgs(message));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Determine whether or not a given document is valid, as far as the index is concerned.
        /// </summary>
        /// <param name="document">The subject of the investigation.</param>
        /// <returns>
        /// A value indicating whether or not the <paramref name="document" /> is valid.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="document" /> is <see langword="null" />.
        /// </exception>
        private static bool IsDocumentValid(Metadata document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Validity depends only on whether the document's location is an item. Other fields
            // are not inspected.
            return document.DocumentLocation.IsItem;
        }

        /// <summary>
        /// Clones and adds an array of specified hits to a specified Writer.
        /// </summary>
        /// <param name="reader">The index.</param>
        /// <param name="writer">The object to write to.</param>
        /// <param name="hits">The hits to clone.</param>
        private void ProcessHits(IndexReader reader, Writer writer, Lucene.Net.Search.TopDocs hits)
        {
            // The reported count is TotalHits. This is the number of matches, which listeners
            // receive at both begin and end.
            int count = hits.TotalHits;
            // Begin and end are paired by the finally below. Listeners get an end notification
            // with the same count even when processing throws.
            OnBeginImportingIndex(count);

            try
            {
                ProcessDocuments(reader, writer, hits.ScoreDocs);

                // A stop request can arrive during the document loop, leaving only part of the
                // source imported. In that case nothing is committed here and IndexCommitted is
                // not raised, so listeners see that event only after a run that went through every
                // hit.
                if (Finish == false)
                {
                    writer.Commit();
                    OnIndexCommitted();
                }
            }
            finally
            {
                OnEndImportingIndex(count);
            }
        }

        /// <summary>
        /// Process an list of specified hits.
        /// </summary>
        /// <param name="reader">The index.</param>
        /// <param name="writer">The Writer that will receive any output.</param>
        /// <param name="scoredDocuments">The hits.</param>
        private void ProcessDocuments(
            IndexReader reader,
            Writer writer,
            IEnumerable<Lucene.Net.Search.ScoreDoc> scoredDocuments)
        {
            foreach (Lucene.Net.Search.ScoreDoc scoredDocument in scoredDocuments)
            {
                // Finish is checked before each document, so a stop request takes effect between
                // documents and never interrupts one halfway.
                if (Finish)
                {
                    break;
                }

                ProcessDocument(reader, writer, scoredDocument);
            }
        }

        /// <summary>
        /// Process a specified hit.
        /// </summary>
        /// <param name="reader">The index.</param>
        /// <param name="writer">The Writer that will receive any output.</param>
        /// <param name="scoredDocument">The hit.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader" /> is <see langword="null" />.<br />- or -<br />
        /// <paramref name="writer" /> is <see langword="null" />.<br />- or -<br />
        /// <paramref name="scoredDocument" /> is <see langword="null" />.
        /// </exception>
        private void ProcessDocument(
            IndexReader reader,
            Writer writer,
            Lucene.Net.Search.ScoreDoc scoredDocument)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (scoredDocument == null)
            {
                throw new ArgumentNullException(nameof(scoredDocument));
            }

            // The stored document is read by its internal number from the same reader that was
            // searched. This keeps the hit numbers valid for the lookup.
            Document document = reader.Document(scoredDocument.Doc);

            // Cloning ties the metadata to the managed index, so the added document belongs to
            // that index.
            try
            {
                var metadata = Metadata.Clone(index, document);

                // Documents whose location is not an item are reported and skipped, not added.
                // ImportingDocument is raised only for documents that are actually written.
                if (IsDocumentValid(metadata))
                {
                    OnImportingDocument(metadata);

                    writer.AddDocument(metadata.Document);
                }
                else
                {
                    OnAnnounce(new Report(
                        ReportLevelType.Warning,
                        this,
                        "Skipping invalid document",
                        metadata.DocumentLocation.Path));
                }
            }
            catch (ArgumentException exception)
            {
                string message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Problem cloning document (argument: {0})",
                    exception.ParamName);

                // The raw stored document is used here because the clone failed and no metadata
                // exists. When the document has no "Location" field, the warning goes out without
                // a path.
                IIndexableField field = document.GetField("Location");

                if (field != null)
                {
                    OnAnnounce(new Report(
                        ReportLevelType.Warning,
                        this,
                        message,
                        field.GetStringValue()));
                }
                else
                {
                    OnAnnounce(new Report(ReportLevelType.Warning, this, message));
                }
            }
        }

        #endregion
    }
}
