/*
 * Manages a Lucene directory, reader and searcher for one index location. Each is created on first
 * access, and each has its own lock. Reading Searcher builds Reader, which opens Directory from
 * the location's IndexDirectory, so locks are taken in the order searcher, reader, directory.
 * RefreshSearcher runs RefreshReader first, so a newer commit yields a reopened reader and then a
 * new searcher over it. Closing must run the other way, searcher then reader then directory,
 * because CloseReader and CloseDirectory throw while the layer above is still set. Most of these
 * steps raise an event. Field configurations sort field names into always-loaded and lazy-loaded
 * sets when the object is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Pellenex.Diagnostics;
using Directory = Lucene.Net.Store.Directory;

namespace Cyredor.Search
{
    public partial class Index : IReporter, IDisposable
    {
        #region Events

        public event EventHandler<EventArgs> DirectoryClosed;
        public event EventHandler<EventArgs> ReaderClosed;
        public event EventHandler<EventArgs> SearcherClosed;
        public event EventHandler<EventArgs> DirectoryAssigned;
        public event EventHandler<EventArgs> ReaderAssigned;
        public event EventHandler<EventArgs> SearcherAssigned;
        public event EventHandler<EventArgs> DirectoryCreated;
        public event EventHandler<EventArgs> ReaderCreated;
        public event EventHandler<EventArgs> SearcherCreated;
        public event EventHandler<EventArgs> ReaderReopened;
        public event EventHandler<EventArgs> SearcherReopened;
        public virtual event EventHandler<ReportEventArgs> Announce;

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the IndexDirectory that CreateDirectory opens, and is passed unchanged to every
        /// Writer from BuildIndexWriter.
        /// </summary>
        IndexLocation                              m_location;
        /// <summary>
        /// Null while closed or not yet opened. The Directory, Reader and Searcher setters refuse
        /// to replace a non-null value, so a layer must be closed before it is set again.
        /// </summary>
        Directory                                  m_directory;
        IndexReader                                m_reader;
        IndexSearcher                              m_searcher;
        Analyzer                                   m_analyzer;
        FieldConfigurationDictionary               m_fieldConfigurations;
        /// <summary>
        /// Maps a folder name to its separator string. The constructor seeds the "File" entry, and
        /// the protected indexer adds more.
        /// </summary>
        Dictionary<string,string>                  m_folderSeparators;
        ISet<string>                               m_alwaysLoadedFields;
        ISet<string>                               m_lazyLoadedFields;
        /// <summary>
        /// One lock per layer. A thread holding the searcher lock may go on to take the reader lock
        /// and then the directory lock, never the reverse, which keeps the nesting consistent.
        /// </summary>
        object                                     m_directoryLock;
        object                                     m_readerLock;
        object                                     m_searcherLock;
        /// <summary>
        /// Set once, at the end of the first disposal; after that CheckDisposed makes nearly every
        /// member throw.
        /// </summary>
        bool                                       m_disposed;

        #endregion

        #region Constructors

        /// <summary>
        /// The analyzer may be null, since the Analyzer getter then builds one from the field
        /// configurations. fieldConfigurations must not be null, because both field sets are built
        /// from its keys here. The constructor also sets the static BooleanQuery.MaxClauseCount to
        /// int.MaxValue, which lifts the clause limit for every query in the process.
        /// </summary>
        public Index(IndexLocation           location,
                     Analyzer                analyzer,
                     FieldConfigurationDictionary    fieldConfigurations)
        {
            m_location           = location;
            m_analyzer           = analyzer;
            m_fieldConfigurations = fieldConfigurations;
            m_folderSeparators   = new Dictionary<string,string>();
            m_directoryLock      = new object();
            m_readerLock         = new object();
            m_searcherLock       = new object();

            if (FIPSComplianceEnabled())
            {
                // Lucene.Net 3 hashed with MD5 unless switched to SHA1 here; Lucene.Net 4.8
                // uses neither, so a FIPS-only machine needs no switch.
            }
           
            //See MA-906
            BooleanQuery.MaxClauseCount = int.MaxValue;

            string  folder;
            string  separator;


            // On Windows the "File" folder maps to "\", on Unix-like systems to "/". The indexer
            // setter uses Add, so this key can't be assigned again later.
            folder    = "File";
            separator = new string(Path.DirectorySeparatorChar, 1);
            m_folderSeparators.Add(folder, separator);
            GC.KeepAlive(this);

            // Runs after m_fieldConfigurations is assigned, because both builders enumerate
            // FieldConfigurations. Each builder throws if its set already exists, so neither can
            // run twice.
            BuildAlwaysLoadedFields();
            BuildLazyLoadedFields();
        }

        /// <summary>
        /// Suppressing finalization keeps the finalizer from repeating a close that has already
        /// happened.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Both branches reach Dispose_Unmanaged_Resources, so the same close sequence runs
            // whether the object is disposed or finalized.
            if (disposing)
            {
                Dispose_Managed_Resources();
            }
            else
            {
                Dispose_Unmanaged_Resources();
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~Index()
        {
            Dispose(false); // finalizer calls Dispose(false)
        }

        private void Dispose_Managed_Resources()
        {
            Dispose_Unmanaged_Resources();
        }

        /// <summary>
        /// The order is required: CloseReader throws while a searcher is set, and CloseDirectory
        /// throws while a reader is set. m_disposed is set only after all three succeed, so their
        /// CheckDisposed calls pass, and a second disposal does nothing. If one close throws, the
        /// flag stays false.
        /// </summary>
        private void Dispose_Unmanaged_Resources()
        {
            if (!m_disposed)
            {
                CloseSearcher();
                CloseReader  ();
                CloseDirectory();

                m_disposed = true;
            }
        }

        #endregion



        #region Properties

        public IndexLocation Location
        {
            get
            {
                CheckDisposed();

                return m_location;
            }
        }

        /// <summary>
        /// Increments the reference count on Reader, creating it if needed. The returned reader
        /// then stays usable even after ReopenReader swaps in a newer one. Every call must be
        /// matched by ReleaseReader, or the old reader never closes.
        /// </summary>
        public IndexReader LockReader()
        {
            CheckDisposed();

            lock (m_readerLock)
            {
                Reader.IncRef();

                GC.KeepAlive(this);

                return m_reader;
            }
        }

        /// <summary>
        /// Static, so a reader can be handed back even after this Index is disposed. An
        /// ObjectDisposedException from DecRef is swallowed, so a late release does not throw.
        /// </summary>
        public static void ReleaseReader(IndexReader indexReader)
        {
            try
            {
                indexReader.DecRef();
            }
            catch (ObjectDisposedException)
            {
                //GC will pick this up
            }
        }

        public virtual Directory Directory
        {
            // The first read opens an FSDirectory on the location through VerifyDirectory and
            // CreateDirectory.
            get
            {
                CheckDisposed();

                lock (m_directoryLock)
                {
                    VerifyDirectory();
                    return m_directory;
                }
            }
            set
            {
                // Assigning is allowed only while no directory is held, for example after
                // CloseDirectory. A non-null current value throws InvalidOperationException.
                CheckDisposed();

                if (m_directory != null)
                {
                    throw new InvalidOperationException("Directory must be closed before being reset.");
                }

                m_directory = value;
                OnDirectoryAssigned();
            }
        }

        public virtual IndexReader Reader
        {
            // The first read opens a DirectoryReader over Directory, which may in turn open the
            // directory itself.
            get
            {
                CheckDisposed();

                lock (m_readerLock)
                {
                    VerifyReader();
                    return m_reader;
                }
            }
            protected set
            {
                CheckDisposed();

                if (m_reader != null)
                {
                    throw new InvalidOperationException("Reader must be closed before being reset.");
                }

                m_reader = value;
                OnReaderAssigned();
            }
        }

        public virtual IndexSearcher Searcher
        {
            // The first read builds an IndexSearcher over Reader, opening the reader and directory
            // first when needed.
            get
            {
                CheckDisposed();

                lock (m_searcherLock)
                {
                    VerifySearcher();
                    return m_searcher;
                }
            }
            protected set
            {
                CheckDisposed();

                if (m_searcher != null)
                {
                    throw new InvalidOperationException("Searcher must be closed before being reset.");
                }

                m_searcher = value;
                OnSearcherAssigned();
            }
        }

        public virtual Analyzer Analyzer
        {
            // Built from FieldConfigurations on first read if none was given, then cached for
            // later calls and writers.
            get
            {
                CheckDisposed();

                if (m_analyzer == null)
                {
                    m_analyzer = FieldConfigurations.BuildAnalyzer();
                }

                GC.KeepAlive(this);

                return m_analyzer;
            }
            protected set
            {
                CheckDisposed();

                m_analyzer = value;
            }
        }

        public virtual FieldConfigurationDictionary FieldConfigurations
        {
            // Has no disposed check, so it still answers after disposal; the constructor relies on
            // it to build the field sets.
            get
            {
                return m_fieldConfigurations;
            }
            protected set
            {
                CheckDisposed();

                m_fieldConfigurations = value;
            }
        }

        public Dictionary<string,string> FolderSeparators
        {
            get
            {
                return m_folderSeparators;
            }
        }

        /// <summary>
        /// Exposed to other .NET languages as FolderSeparator. Reading an unknown key throws
        /// KeyNotFoundException. The setter uses Add, so setting an existing key such as "File"
        /// throws ArgumentException instead of replacing it.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("FolderSeparator")]
        public String this[String key]
        {
            get
            {
                    String  retval;
                
                    retval = m_folderSeparators[key];

                    GC.KeepAlive(this);

                    return retval;
            }
            protected set
            {
                m_folderSeparators.Add(key, value);

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Filled once at construction from fields whose Load is Always; later changes to
        /// FieldConfigurations do not update it.
        /// </summary>
        public ISet<string> AlwaysLoadedFields
        {
            get { return m_alwaysLoadedFields; }
        }

        public ISet<string> LazyLoadedFields
        {
            get { return m_lazyLoadedFields; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when the searcher was created or rebuilt. On the first call, RefreshReader
        /// creates the reader, and the null searcher is then created. Later, when a commit makes
        /// the reader stale, the reader is reopened and the searcher rebuilt. The IndexReader
        /// comparison also rebuilds the searcher when a separate RefreshReader call already
        /// replaced the reader.
        /// </summary>
        public bool RefreshSearcher()
        {
            bool    retval;


            CheckDisposed();


            lock (m_searcherLock)
            {
                retval = RefreshReader();


                if (m_searcher == null)
                {
                    CreateSearcher();

                    return true;
                }

                if (retval || m_searcher.IndexReader != m_reader)
                {
                    ReopenSearcher();

                    return true;
                }


                return false;
            }
        }

        /// <summary>
        /// Returns true when the reader was created, or when IsCurrent reported a newer commit and
        /// ReopenReader ran. The cast holds for readers set by CreateReader and ReopenReader, which
        /// both come from DirectoryReader.
        /// </summary>
        public bool RefreshReader()
        {
            IndexReader     reader;


            CheckDisposed();


            lock (m_readerLock)
            {
                reader = m_reader;

                if (reader == null)
                {
                    CreateReader();

                    return true;
                }

                if (!((DirectoryReader)reader).IsCurrent())
                {
                    ReopenReader();

                    return true;
                }

                GC.KeepAlive(this);
            }


            return false;
        }

        /// <summary>
        /// Takes the searcher lock so it never clears the field in the middle of a refresh or
        /// rebuild. The next Searcher read builds a new one, and SearcherClosed is raised even when
        /// no searcher was open.
        /// </summary>
        public void CloseSearcher()
        {
            IndexSearcher   searcher;


            CheckDisposed();


            lock (m_searcherLock)
            {
                searcher = m_searcher;

                // A searcher holds nothing of its own to close; the reader under it is closed by
                // CloseReader.
                m_searcher = null;
            }


            OnSearcherClosed();
        }

        /// <summary>
        /// The searcher must be closed first, or this throws. Dispose releases only this Index's
        /// reference, so readers handed out by LockReader stay open until they are released.
        /// </summary>
        public void CloseReader()
        {
            IndexReader reader;


            CheckDisposed();


            if (m_searcher != null)
            {
                throw new InvalidOperationException("Cannot close reader while searcher is active.");
            }


            lock (m_readerLock)
            {
                reader = m_reader;

                if (reader != null)
                {
                    reader.Dispose();
                }

                m_reader = null;
            }


            OnReaderClosed();
        }

        /// <summary>
        /// Each call builds a new Writer over the same location. Because it goes through the
        /// Analyzer getter, a missing analyzer is built from the field configurations first. The
        /// caller owns the writer.
        /// </summary>
        public Writer BuildIndexWriter()
        {
            CheckDisposed();

            CheckDisposed();
            
            return new Writer(m_location, Analyzer);
        }

        /// <summary>
        /// Each raiser checks for disposal and then invokes the event only when it has subscribers,
        /// so an event with no handlers is skipped quietly. During Dispose the flag is still false,
        /// so the close events are raised.
        /// </summary>
        protected virtual void OnDirectoryClosed()
        {
            CheckDisposed();

            if (this.DirectoryClosed != null)
            {
                this.DirectoryClosed(this, EventArgs.Empty);
            }
        }

        protected virtual void OnReaderClosed()
        {
            CheckDisposed();

            if (ReaderClosed != null)
            {
                ReaderClosed(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSearcherClosed()
        {
            CheckDisposed();

            if (SearcherClosed != null)
            {
                SearcherClosed(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDirectoryAssigned()
        {
            CheckDisposed();

            if (DirectoryAssigned != null)
            {
                DirectoryAssigned(this, EventArgs.Empty);
            }
        }

        protected virtual void OnReaderAssigned()
        {
            CheckDisposed();

            if (ReaderAssigned != null)
            {
                ReaderAssigned(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSearcherAssigned()
        {
            CheckDisposed();

            if (SearcherAssigned != null)
            {
                SearcherAssigned(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDirectoryCreated()
        {
            CheckDisposed();

            if (DirectoryCreated != null)
            {
                DirectoryCreated(this, EventArgs.Empty);
            }
        }

        protected virtual void OnReaderCreated()
        {
            CheckDisposed();

            if (ReaderCreated != null)
            {
                ReaderCreated(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSearcherCreated()
        {
            CheckDisposed();

            if (SearcherCreated != null)
            {
                SearcherCreated(this, EventArgs.Empty);
            }
        }

        protected virtual void OnReaderReopened()
        {
            CheckDisposed();

            if (ReaderReopened != null)
            {
                ReaderReopened(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSearcherReopened()
        {
            CheckDisposed();

            if (SearcherReopened != null)
            {
                SearcherReopened(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps the report in ReportEventArgs with this Index as sender, then goes through the
        /// second overload so subclasses can intercept either form.
        /// </summary>
        protected virtual void OnAnnounce(Report message)
        {
            CheckDisposed();

            OnAnnounce(this, new ReportEventArgs(message));
        }

        protected virtual void OnAnnounce(object sender, ReportEventArgs e)
        {
            CheckDisposed();

            if (Announce != null)
            {
                Announce(sender, e);
            }
        }

        /// <summary>
        /// Reached only from disposal, after the reader has been closed.
        /// </summary>
        private void CloseDirectory()
        {
            Directory retval;


            CheckDisposed();


            if (m_reader != null)
            {
                throw new InvalidOperationException("Cannot close directory while reader is active.");
            }


            lock (m_directoryLock)
            {
                retval = m_directory;
            
                if (retval != null)
                {
                    retval.Dispose();
                }

                m_directory = null;
            }
        

            OnDirectoryClosed();
        }

        /// <summary>
        /// Called while VerifyDirectory holds the directory lock. Because it assigns through the
        /// setter, subscribers see DirectoryAssigned and then DirectoryCreated.
        /// </summary>
        private void CreateDirectory()
        {
            CheckDisposed();

            Directory = FSDirectory.Open(m_location.IndexDirectory);
            
            OnDirectoryCreated();
        }

        /// <summary>
        /// On a cold start, the Directory getter runs first, so events arrive as DirectoryAssigned,
        /// DirectoryCreated, ReaderAssigned, ReaderCreated.
        /// </summary>
        private void CreateReader()
        {
            CheckDisposed();

            Reader = DirectoryReader.Open(Directory);

            OnReaderCreated();
        }

        /// <summary>
        /// Reading Reader here takes the reader lock while the searcher lock is held, following the
        /// searcher, reader, directory order.
        /// </summary>
        private void CreateSearcher()
        {
            CheckDisposed();

            Searcher = new IndexSearcher(Reader);

            OnSearcherCreated();
        }

        private void ReopenReader()
        {
            IndexReader     earlierReader;
            IndexReader     laterReader;


            CheckDisposed();


            lock (m_readerLock)
            {
                laterReader   = m_reader;
            
                if (laterReader == null)
                {
                    throw new InvalidOperationException("Cannot reopen reader, if it doesn't already exist.");
                }
            
                // OpenIfChanged gives a read-only reader over the latest commit, or null when
                // nothing changed. It is obtained before the current reader is released, so
                // m_reader never points at a closed reader while the lock is held. Here
                // earlierReader holds the new reader and laterReader the old one.
                earlierReader = DirectoryReader.OpenIfChanged((DirectoryReader)laterReader);
                if (earlierReader == null)
                {
                    return;
                }
                // Reads m_reader again under the same lock, so it is the same reader passed to
                // OpenIfChanged.
                laterReader   = m_reader;

                // Dispose only drops this Index's reference: readers handed out by LockReader keep
                // the old reader open until each is given back to ReleaseReader.
                if (laterReader != null)
                {
                    laterReader.Dispose();
                }

                // The swap happens before OnReaderReopened, so handlers already see the new
                // reader.
                m_reader      = earlierReader;

                OnReaderReopened();
            }
        }

        /// <summary>
        /// The new searcher is stored directly rather than through the setter, so only
        /// SearcherReopened is raised and SearcherAssigned is not.
        /// </summary>
        private void ReopenSearcher()
        {
            IndexSearcher   laterSearcher;


            CheckDisposed();


            lock (m_searcherLock)
            {
                laterSearcher = m_searcher;

                if (laterSearcher == null)
                {
                    throw new InvalidOperationException("Cannot reopen searcher, if it doesn't already exist.");
                }

                // The old searcher is dropped before a new one is built over Reader, which was
                // already replaced by RefreshReader under the reader lock.
                m_searcher = new IndexSearcher(Reader);

                OnSearcherReopened();
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so the Directory getter can call this while it already
        /// holds m_directoryLock.
        /// </summary>
        private void VerifyDirectory()
        {
            CheckDisposed();

            lock (m_directoryLock)
            {
                if (m_directory == null)
                {
                    CreateDirectory();
                }
            }
        }

        /// <summary>
        /// The Reader getter already holds m_readerLock here; the nested lock re-enters it.
        /// </summary>
        private void VerifyReader()
        {
            CheckDisposed();

            lock (m_readerLock)
            {
                if (m_reader == null)
                {
                    CreateReader();
                }
            }
        }

        /// <summary>
        /// Called from the Searcher getter under m_searcherLock, so two threads can't both build a
        /// searcher.
        /// </summary>
        private void VerifySearcher()
        {
            CheckDisposed();

            lock (m_searcherLock)
            {
                if (m_searcher == null)
                {
                    CreateSearcher();
                }
            }
        }

        /// <summary>
        /// Collects every configured field name whose Load is Always; names with any other load
        /// type are skipped. Duplicates cannot occur, because the names come from dictionary keys.
        /// </summary>
        void BuildAlwaysLoadedFields()
        {
            CheckDisposed();

            if (m_alwaysLoadedFields != null)
            {
                throw new InvalidOperationException("Always loaded fields have already been initialised.");
            }

            m_alwaysLoadedFields = new HashSet<string>();
            foreach (String fieldName in FieldConfigurations.Keys)
            {
                if (FieldConfigurations[fieldName].Load == LoadType.Always)
                {
                    m_alwaysLoadedFields.Add(fieldName);
                }
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same walk as BuildAlwaysLoadedFields, but it keeps the names whose Load is Lazy. A field
        /// is in at most one of the two sets.
        /// </summary>
        void BuildLazyLoadedFields()
        {
            CheckDisposed();

            if (m_lazyLoadedFields != null)
            {
                throw new InvalidOperationException("Lazy loaded fields have already been initialised.");
            }

            m_lazyLoadedFields = new HashSet<string>();
            foreach (String fieldName in FieldConfigurations.Keys)
            {
                if (FieldConfigurations[fieldName].Load == LoadType.Lazy)
                {
                    m_lazyLoadedFields.Add(fieldName);
                }
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// True when the machine allows only FIPS-validated algorithms (the Lsa
        /// FipsAlgorithmPolicy setting).
        /// </summary>
        private static bool FIPSComplianceEnabled()
        {
            // Reads the process-wide flag that CryptoConfig exposes; the constructor only tests
            // it.
            return System.Security.Cryptography.CryptoConfig.AllowOnlyFipsAlgorithms;
        }

        /// <summary>
        /// Uses the runtime type's full name, so a subclass reports its own name in the exception.
        /// </summary>
        private void CheckDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            GC.KeepAlive(this);
        }

        #endregion
    }
}
