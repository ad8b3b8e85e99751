/*
 * Buffers reports in memory and writes them in batches to an SQLite database, which is created and
 * checked lazily on the first flush. Log filters each report by level, queues it with its
 * timestamp and raises MessageLogged, and it forces an immediate flush for errors; a timer started
 * in the constructor flushes the rest at a fixed interval. All flushes run under one lock, so
 * flushes from the timer thread, error logging, Flush and Dispose never overlap. The queue is the
 * state they share with logging threads. Each database operation opens its own connection, except
 * where an attached database must stay on one connection.
 */
namespace Pellenex.Diagnostics
{
    using System;
    using System.Collections.Concurrent;
    using System.Data.SQLite;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Timers;

    /// <summary>
    /// Dispose stops the timer and writes whatever is still queued. Afterwards most members throw
    /// ObjectDisposedException through CheckDisposed.
    /// </summary>
    public class DatabaseLogger
        : IDisposable
    {
        /// <summary>
        /// Stored as the Version setting. When the value read from an existing file differs, the
        /// first flush drops the Messages table and the views, so changing this number discards the
        /// messages already logged in existing databases.
        /// </summary>
        private const int CurrentDatabaseVersion = 2 ;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so the periodic flush runs
        /// at the same time as callers of Log.
        /// </summary>
        private readonly Timer messageCommitTimer ;
        /// <summary>
        /// Pending reports paired with their timestamps. Log appends to it, and only
        /// FlushMessageBufferUnlocked removes entries, after their transaction commits.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<DateTime, Report>> messageBuffer = new ConcurrentQueue<Tuple<DateTime, Report>>() ;
        /// <summary>
        /// Serializes every flush, together with the schema setup done on the first flush.
        /// </summary>
        private readonly object messageFlushLock = new object() ;
        /// <summary>
        /// Connection string passed to every new SQLiteConnection. It is built once from the
        /// database path.
        /// </summary>
        private readonly string connectionText ;
        private readonly string databasePath ;
        /// <summary>
        /// Age in days beyond which RemoveOldMessages deletes rows. Zero passes the check above.
        /// </summary>
        private readonly int logRemovalThresholdDays ;
        private bool debugging ;
        private bool disposed ;
        /// <summary>
        /// Read and cleared only under the flush lock. It stays true until the whole first-flush
        /// setup finishes, so a setup that threw is run again on the next flush.
        /// </summary>
        private bool firstFlush = true ;

        /// <summary>
        /// Validates the arguments, builds the connection string and starts the flush timer at
        /// once. No file is touched until the first flush. The Timer constructor rejects an
        /// interval of zero or less.
        /// </summary>
        public DatabaseLogger(string databasePath, TimeSpan logFlushInterval, int logRemovalThresholdDays)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                throw new ArgumentNullException("databasePath") ;
            }

            if (logRemovalThresholdDays < 0)
            {
                throw new ArgumentOutOfRangeException(paramName: "logRemovalThresholdDays", actualValue: logRemovalThresholdDays, message: "Only positive values allowed") ;
            }

            this.logRemovalThresholdDays = logRemovalThresholdDays ;

            this.connectionText =
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Data Source={0};PRAGMA auto_vacuum=FULL",
                    databasePath) ;

            this.databasePath = databasePath ;

            // The first Elapsed fires one interval after construction. Until then, or until an
            // explicit Flush or an error report, the database file and its tables do not exist.
            this.messageCommitTimer = new Timer(logFlushInterval.TotalMilliseconds) ;
            this.messageCommitTimer.Elapsed += this.MessageCommitTimer_Elapsed ;
            this.messageCommitTimer.Start() ;
        }

        /// <summary>
        /// Raised synchronously on the thread that called Log, after the report is queued and
        /// before any error flush. It is raised only for reports that pass the level filter.
        /// </summary>
        public event EventHandler<TimedReportEventArgs> MessageLogged ;

        /// <summary>
        /// When true, Debug-level reports are kept as well; otherwise Log discards reports below
        /// Info before queuing them.
        /// </summary>
        public virtual bool Debugging
        {
            get
            {
                this.CheckDisposed() ;
                return this.debugging ;
            }

            set
            {
                this.CheckDisposed() ;
                this.debugging = value ;
            }
        }

        /// <summary>
        /// All internal paths reach the queue through this accessor, so using the queue after
        /// disposal throws.
        /// </summary>
        protected virtual ConcurrentQueue<Tuple<DateTime, Report>> MessageBuffer
        {
            get
            {
                this.CheckDisposed() ;
                return this.messageBuffer ;
            }
        }

        protected virtual object MessageFlushLock
        {
            get
            {
                this.CheckDisposed() ;
                return this.messageFlushLock ;
            }
        }

        /// <summary>
        /// Writes every queued report now, on the calling thread, and runs the first-flush schema
        /// setup if it has not happened yet. It blocks while a timer flush holds the lock.
        /// </summary>
        public virtual void Flush()
        {
            this.CheckDisposed() ;

            this.FlushMessageBuffer() ;
        }

        /// <summary>
        /// Copies rows from another log database into this one: the rows whose MessageId is within
        /// rowLimit of the source's highest ID, plus every Critical or Error row whatever its age.
        /// </summary>
        public virtual void PopulateFrom(string source, int rowLimit)
        {
            if (string.IsNullOrEmpty(source))
            {
                throw new ArgumentNullException("source") ;
            }

            if (rowLimit < 1)
            {
                throw new ArgumentOutOfRangeException(paramName: "rowLimit", actualValue: rowLimit, message: "Row limit must be greater than zero") ;
            }

            this.CheckDisposed() ;

            // On a fresh instance this flush creates the directory, the tables and the views, so
            // the Messages table exists for the INSERT. It also writes pending reports before the
            // copied rows.
            this.Flush() ;

            using (SQLiteConnection connection = new SQLiteConnection(this.connectionText))
            {
                connection.Open() ;

                // ATTACH applies only to this connection, so the SELECT and the INSERT below must
                // run on the same connection instead of going through ExecuteSimpleSqlCommand's
                // own.
                using (SQLiteCommand attachCommand = new SQLiteCommand("ATTACH DATABASE @source AS source", connection))
                {
                    attachCommand.Parameters.Add(new SQLiteParameter("@source", source)) ;
                    attachCommand.ExecuteNonQuery() ;
                }

                // -1 means the source has no rows. MAX over an empty table returns NULL, which is
                // read as DBNull and fails the long? cast, so -1 stays and the copy is skipped.
                long maxMessageId = -1 ;

                using (SQLiteCommand maxMessageIdCommand = new SQLiteCommand("SELECT MAX(MessageId) FROM source.Messages", connection))
                using (SQLiteDataReader maxMessageIdReader = maxMessageIdCommand.ExecuteReader())
                {
                    if (maxMessageIdReader.Read())
                    {
                        long? messageId = maxMessageIdReader[0] as long? ;
                        if (messageId != null)
                        {
                            maxMessageId = (long)messageId ;
                        }
                    }
                }

                // Example: a source maximum of 1000 with rowLimit 100 selects MessageId 901 to
                // 1000, plus any older Critical and Error rows.
                if (maxMessageId != -1)
                {
                    // Only a long is formatted into this SQL. MessageId is not copied, so
                    // AUTOINCREMENT assigns new IDs in source order.
                    string insertCommandValue = string.Format(
                        CultureInfo.InvariantCulture,
                        "INSERT INTO Messages (Time, ReportLevel, Context, PrivacyLevel, Message, Data, Thread) " +
                        "\tSELECT Time, ReportLevel, Context, PrivacyLevel, Message, Data, Thread FROM source.Messages" +
                        "\t\tWHERE " +
                        "\t\t\tReportLevel IN ('Critical', 'Error') " +
                        "\t\t\tOR " +
                        "\t\t\tMessageId > {0} " +
                        "\t\tORDER BY MessageId",
                        maxMessageId - rowLimit) ;

                    this.ExecuteSimpleSqlCommand(connection, insertCommandValue) ;
                }
            }
        }

        /// <summary>
        /// Stamps the report with DateTime.UtcNow and then takes the same path as the timed
        /// overload.
        /// </summary>
        public virtual void Log(Report message)
        {
            this.CheckDisposed() ;

            this.Log(DateTime.UtcNow, message) ;
        }

        /// <summary>
        /// Filters the report by level, queues it and notifies handlers. For Error and above it
        /// then flushes synchronously, so such a call waits on database I/O and on any flush
        /// already in progress.
        /// </summary>
        public virtual void Log(DateTime time, Report message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message") ;
            }

            this.CheckDisposed() ;

            // Levels compare as enum values. A report passes when its value is at least Debug
            // while debugging, or at least Info otherwise.
            ReportLevelType messageReportLevelThreshold = this.Debugging ? ReportLevelType.Debug : ReportLevelType.Info ;
            if (message.ReportLevel < messageReportLevelThreshold)
            {
                return ;
            }

            this.Log(new Tuple<DateTime, Report>(time, message)) ;
            this.OnMessageLogged(time, message) ;

            if (message.ReportLevel >= ReportLevelType.Error)
            {
                // Logged an error; flush messages to debug the problem.
                this.Flush() ;
            }
        }

        /// <summary>
        /// A second call does nothing, because Dispose(bool) checks the disposed flag.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true) ;
            GC.SuppressFinalize(this) ;
        }

        /// <summary>
        /// Reuses one prepared command for each row. The command must come from
        /// CreateInsertMessageCommand so that the named parameters exist.
        /// </summary>
        protected static void InsertMessage(SQLiteCommand insertCommand, DateTime timestamp, Report message)
        {
            UpdateInsertMessageParameters(insertCommand, timestamp, message) ;
            insertCommand.ExecuteNonQuery() ;
        }

        /// <summary>
        /// Built once per flush and bound to that flush's transaction. The parameters start empty
        /// and UpdateInsertMessageParameters fills them for each row, so the names used here and
        /// there must match.
        /// </summary>
        protected static SQLiteCommand CreateInsertMessageCommand(SQLiteConnection connection, SQLiteTransaction transaction)
        {
            SQLiteCommand insertCommand = new SQLiteCommand(
                "INSERT INTO Messages (Time, ReportLevel, Context, PrivacyLevel, Message, Data, Thread)" +
                "VALUES(@time, @reportLevel, @context, @privacyLevel, @message, @data, @thread)",
                connection,
                transaction) ;

            insertCommand.Parameters.Add(new SQLiteParameter("@time")) ;
            insertCommand.Parameters.Add(new SQLiteParameter("@reportLevel")) ;
            insertCommand.Parameters.Add(new SQLiteParameter("@context")) ;
            insertCommand.Parameters.Add(new SQLiteParameter("@privacyLevel")) ;
            insertCommand.Parameters.Add(new SQLiteParameter("@message")) ;
            insertCommand.Parameters.Add(new SQLiteParameter("@data")) ;
            insertCommand.Parameters.Add(new SQLiteParameter("@thread")) ;

            return insertCommand ;
        }

        /// <summary>
        /// Enum values are written by name through "G" formatting, so ReportLevelType.Error becomes
        /// "Error". The views and PopulateFrom filter on these names, so renaming enum members
        /// changes what they match.
        /// </summary>
        protected static void UpdateInsertMessageParameters(SQLiteCommand command, DateTime timestamp, Report message)
        {
            command.Parameters["@time"].Value = timestamp ;
            command.Parameters["@reportLevel"].Value = message.ReportLevel.ToString("G") ;
            command.Parameters["@context"].Value = message.Context ?? string.Empty ;
            command.Parameters["@privacyLevel"].Value = message.PrivacyLevel.ToString("G") ;
            command.Parameters["@message"].Value = message.Message ?? string.Empty ;
            // Data is the only nullable column, so a null Context, Message or ThreadName is
            // written as an empty string.
            command.Parameters["@data"].Value = message.Data ;
            command.Parameters["@thread"].Value = message.ThreadName ?? string.Empty ;
        }

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave a null to invoke. An exception from a handler
        /// reaches the Log caller after the report is already queued.
        /// </summary>
        protected virtual void OnMessageLogged(DateTime time, Report message)
        {
            this.CheckDisposed() ;

            EventHandler<TimedReportEventArgs> raiseMessageLogged = this.MessageLogged ;

            if (raiseMessageLogged != null)
            {
                raiseMessageLogged(
                    this,
                    new TimedReportEventArgs(
                        time,
                        message)) ;
            }
        }

        /// <summary>
        /// Only queues the record; nothing reaches the database until a flush.
        /// </summary>
        protected virtual void Log(Tuple<DateTime, Report> messageRecord)
        {
            this.CheckDisposed() ;

            this.MessageBuffer.Enqueue(messageRecord) ;
        }

        /// <summary>
        /// Creates the folder that holds the database file; CreateDirectory does nothing when the
        /// folder exists. GetDirectoryName returns null for a root path, and that case is rejected
        /// here.
        /// </summary>
        protected virtual void VerifyLogDirectory()
        {
            this.CheckDisposed() ;

            string databaseFolderPath = Path.GetDirectoryName(this.databasePath) ;

            if (databaseFolderPath == null)
            {
                throw new InvalidOperationException("Database base path leads to empty database directory") ;
            }

            Directory.CreateDirectory(databaseFolderPath) ;
        }

        /// <summary>
        /// Settings must be checked before Messages: a version mismatch drops Messages, and
        /// VerifyMessagesTable then recreates it with the current schema.
        /// </summary>
        protected virtual void VerifyTables()
        {
            this.CheckDisposed() ;

            this.VerifySettingsTable() ;
            this.VerifyMessagesTable() ;
        }

        protected virtual void VerifySettingsTable()
        {
            this.CheckDisposed() ;

            this.ExecuteSimpleSqlCommand(
                "CREATE TABLE IF NOT EXISTS [Settings](" +
                "[SettingId]   INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT," +
                "[Key]         TEXT        NOT NULL    UNIQUE," +
                "[Value]       TEXT        NOT NULL)") ;

            // ReadDatabaseVersion returns -1 for a new, empty Settings table, so a fresh database
            // also takes this branch. In that case the drops do nothing and only the Version row
            // is written.
            int databaseVersion = this.ReadDatabaseVersion() ;
            if (databaseVersion != CurrentDatabaseVersion)
            {
                // Key is UNIQUE, so the old rows must be removed before the Version row is
                // inserted again.
                this.DeleteAllSettings() ;
                this.AddDatabaseVersion() ;

                // The views are not recreated here; the first flush calls VerifyViews after
                // VerifyTables.
                this.DropMessagesTable() ;
                this.DropViews() ;

                // VACUUM rebuilds the file and releases the space of the dropped table. It cannot
                // run inside a transaction, and ExecuteSimpleSqlCommand runs it on a fresh
                // connection that has none.
                this.RestartVacuum() ;
            }
        }

        /// <summary>
        /// The table is created only when it is absent, so an existing table keeps its old columns.
        /// Changing this schema takes effect only through a CurrentDatabaseVersion change, which
        /// drops the table first.
        /// </summary>
        protected virtual void VerifyMessagesTable()
        {
            this.CheckDisposed() ;

            this.ExecuteSimpleSqlCommand(
                "CREATE TABLE IF NOT EXISTS [Messages](" +
                "[MessageId]       INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT," +
                "[Time]            TIMESTAMP   NOT NULL," +
                "[ReportLevel]     TEXT        NOT NULL," +
                "[Context]         TEXT        NOT NULL," +
                "[PrivacyLevel]    TEXT        NOT NULL," +
                "[Message]         TEXT        NOT NULL," +
                "[Data]            TEXT," +
                "[Thread]          TEXT        NOT NULL)") ;
        }


        /// <summary>
        /// Each view filters by level name. The Today* views compare Time with date('now','start of
        /// day'), which SQLite evaluates as midnight UTC of the current day. IF NOT EXISTS keeps an
        /// older definition, so only DropViews after a version change replaces them.
        /// </summary>
        protected virtual void VerifyViews()
        {
            this.CheckDisposed() ;

            this.ExecuteSimpleSqlCommand(
                "CREATE VIEW IF NOT EXISTS [AllCriticalMessages] AS" +
                "\tSELECT * FROM [Messages]" +
                "\t\tWHERE [ReportLevel] = 'Critical'") ;

            this.ExecuteSimpleSqlCommand(
                "CREATE VIEW IF NOT EXISTS [AllErrorMessages] AS" +
                "\tSELECT * FROM [Messages]" +
                "\t\tWHERE [ReportLevel] IN ('Critical', 'Error')") ;

            this.ExecuteSimpleSqlCommand(
                "CREATE VIEW IF NOT EXISTS [AllWarningMessages] AS" +
                "\tSELECT * FROM [Messages]" +
                "\t\tWHERE [ReportLevel] IN ('Critical', 'Error', 'Warning')") ;

            this.ExecuteSimpleSqlCommand(
                "CREATE VIEW IF NOT EXISTS [TodaysCriticalMessages] AS" +
                "\tSELECT * FROM [Messages]" +
                "\t\tWHERE [ReportLevel] = 'Critical'" +
                "\t\tAND [Time] > date('now','start of day')") ;

            this.ExecuteSimpleSqlCommand(
                "CREATE VIEW IF NOT EXISTS [TodaysErrorMessages] AS" +
                "\tSELECT * FROM [Messages]" +
                "\t\tWHERE [ReportLevel] IN ('Critical', 'Error')" +
                "\t\tAND [Time] > date('now','start of day')") ;

            this.ExecuteSimpleSqlCommand(
                "CREATE VIEW IF NOT EXISTS [TodaysWarningMessages] AS" +
                "\tSELECT * FROM [Messages]" +
                "\t\tWHERE [ReportLevel] IN ('Critical', 'Error', 'Warning')" +
                "\t\tAND [Time] > date('now','start of day')") ;
        }

        protected virtual void DeleteAllSettings()
        {
            this.CheckDisposed() ;

            this.ExecuteSimpleSqlCommand("DELETE FROM Settings") ;
        }

        /// <summary>
        /// In the code shown, this is called only when the stored version differs, and it removes
        /// every logged message.
        /// </summary>
        protected virtual void DropMessagesTable()
        {
            this.CheckDisposed() ;

            this.ExecuteSimpleSqlCommand("DROP TABLE IF EXISTS [Messages]") ;
        }

        /// <summary>
        /// Example: a threshold of 7 produces "DELETE FROM Messages WHERE Time &lt; date('now','-7
        /// day')", which removes rows older than midnight UTC seven days ago. It runs during the
        /// first-flush setup.
        /// </summary>
        protected virtual void RemoveOldMessages()
        {
            this.CheckDisposed() ;

            string deleteOldLogMessagesCommand = string.Format(
                    CultureInfo.InvariantCulture,
                    "DELETE FROM Messages WHERE Time < date('now','-{0} day')",
                    this.logRemovalThresholdDays) ;

            this.ExecuteSimpleSqlCommand(deleteOldLogMessagesCommand) ;
        }

        /// <summary>
        /// The names must match those created in VerifyViews. A view left out here would keep its
        /// old definition after a version change.
        /// </summary>
        protected virtual void DropViews()
        {
            this.CheckDisposed() ;

            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [AllCriticalMessages]") ;
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [AllErrorMessages]") ;
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [AllWarningMessages]") ;
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [TodaysCriticalMessages]") ;
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [TodaysErrorMessages]") ;
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [TodaysWarningMessages]") ;
        }

        protected virtual void AddDatabaseVersion()
        {
            this.CheckDisposed() ;

            this.AddDatabaseVersion(CurrentDatabaseVersion) ;
        }

        protected virtual void AddDatabaseVersion(int version)
        {
            this.CheckDisposed() ;

            this.AddSetting("Version", version.ToString(CultureInfo.InvariantCulture)) ;
        }

        /// <summary>
        /// Fails with a constraint error when the key already exists, because Key is UNIQUE. The
        /// values are sent as parameters.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Values are passed as parameters")]
        protected virtual void AddSetting(string key, string value)
        {
            this.CheckDisposed() ;

            using (SQLiteConnection connection = new SQLiteConnection(this.connectionText))
            {
                connection.Open() ;

                using (SQLiteCommand settingInsertCommand = new SQLiteCommand("INSERT INTO Settings ( Key, Value ) VALUES ( @settingKey, @settingValue )", connection))
                {
                    settingInsertCommand.Parameters.Add(new SQLiteParameter("@settingKey", key)) ;
                    settingInsertCommand.Parameters.Add(new SQLiteParameter("@settingValue", value)) ;
                    settingInsertCommand.ExecuteNonQuery() ;
                }
            }
        }

        /// <summary>
        /// Reads the Value of every row whatever its Key and keeps the last one that parses, so any
        /// other digit-only setting would also count as a version. NumberStyles.None accepts digits
        /// only: "2" gives 2, while " 2" or "-1" are skipped. The result is -1 when nothing parses,
        /// including for an empty table.
        /// </summary>
        protected virtual int ReadDatabaseVersion()
        {
            this.CheckDisposed() ;

            int databaseVersion = -1 ;

            using (SQLiteConnection connection = new SQLiteConnection(this.connectionText))
            {
                connection.Open() ;

                using (SQLiteCommand versionSettingQueryCommand = new SQLiteCommand("SELECT Value FROM Settings", connection))
                using (SQLiteDataReader versionSettingReader = versionSettingQueryCommand.ExecuteReader())
                {
                    while (versionSettingReader.Read())
                    {
                        int tempVersion ;
                        if (int.TryParse(
                            (string)versionSettingReader[0],
                            NumberStyles.None,
                            CultureInfo.InvariantCulture,
                            out tempVersion))
                        {
                            databaseVersion = tempVersion ;
                        }
                    }
                }
            }

            return databaseVersion ;
        }

        /// <summary>
        /// Runs on a thread-pool thread at each interval. After disposal, CheckDisposed throws here
        /// instead of writing.
        /// </summary>
        protected virtual void MessageCommitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.CheckDisposed() ;

            this.FlushMessageBuffer() ;
        }

        /// <summary>
        /// Holds the lock across both the setup and the write. On an SQLiteException from either,
        /// it recreates the directory and the tables and retries the write once; a second failure
        /// propagates to the caller.
        /// </summary>
        protected virtual void FlushMessageBuffer()
        {
            this.CheckDisposed() ;

            lock (this.MessageFlushLock)
            {
                try
                {
                    if (this.firstFlush)
                    {
                        this.VerifyLogDirectory() ;
                        this.VerifyTables() ;
                        this.VerifyViews() ;
                        this.RemoveOldMessages() ;

                        this.firstFlush = false ;
                    }

                    this.FlushMessageBufferUnlocked() ;
                }
                catch (SQLiteException)
                {
                    // Reports from the failed attempt are still queued, because a rolled-back
                    // write leaves the queue untouched, so this retry writes them again.
                    this.VerifyLogDirectory() ;
                    this.VerifyTables() ;

                    this.FlushMessageBufferUnlocked() ;
                }
            }
        }

        /// <summary>
        /// The caller must hold MessageFlushLock. This writes the reports queued when it starts in
        /// one transaction and removes them from the queue only after the commit.
        /// </summary>
        protected virtual void FlushMessageBufferUnlocked()
        {
            this.CheckDisposed() ;

            using (SQLiteConnection connection = new SQLiteConnection(this.connectionText))
            {
                connection.Open() ;

                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    int writtenCount = 0 ;
                    using (SQLiteCommand insertCommand = CreateInsertMessageCommand(connection, transaction))
                    {
                        // Enumerating a ConcurrentQueue walks a snapshot, so reports enqueued
                        // during this loop are not written now and wait for the next flush.
                        foreach (Tuple<DateTime, Report> messageRecord in this.MessageBuffer)
                        {
                            DateTime timestamp = messageRecord.Item1 ;
                            Report message = messageRecord.Item2 ;

                            InsertMessage(insertCommand, timestamp, message) ;
                            writtenCount++ ;
                        }
                    }

                    // If an insert throws, Commit is skipped and disposing the transaction rolls
                    // it back, so a retry never writes a row twice.
                    transaction.Commit() ;

                    Tuple<DateTime, Report> committedRecord ;
                    // Only flushes dequeue, and they hold the lock, so the first writtenCount
                    // entries are exactly the ones just committed. Example: with 5 written while 2
                    // more arrived, the 2 later ones stay queued.
                    for (int i = 0; i < writtenCount; i++)
                    {
                        this.MessageBuffer.TryDequeue(out committedRecord) ;
                    }
                }
            }
        }

        protected virtual void RestartVacuum()
        {
            this.CheckDisposed() ;

            this.ExecuteSimpleSqlCommand("VACUUM") ;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Values checked here")]
        protected virtual void ExecuteSimpleSqlCommand(string commandValue)
        {
            this.CheckDisposed() ;

            using (SQLiteConnection connection = new SQLiteConnection(this.connectionText))
            {
                connection.Open() ;
                this.ExecuteSimpleSqlCommand(connection, commandValue) ;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Values checked here")]
        protected virtual void ExecuteSimpleSqlCommand(SQLiteConnection connection, string commandValue)
        {
            this.CheckDisposed() ;

            using (SQLiteCommand command = new SQLiteCommand(commandValue, connection))
            {
                command.ExecuteNonQuery() ;
            }
        }

        /// <summary>
        /// The timer is stopped before the final flush so that no new Elapsed starts. The disposed
        /// flag is set only after the flush, because FlushMessageBuffer calls CheckDisposed and
        /// would otherwise throw. With disposing false nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                Timer commitTimer = this.messageCommitTimer ;
                if (commitTimer != null)
                {
                    commitTimer.Stop() ;
                    commitTimer.Dispose() ;
                }

                this.FlushMessageBuffer() ;

                this.disposed = true ;
            }
        }

        protected virtual void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName) ;
            }
        }
    }
}
