/*
 * Builds an SQLite file of selected Windows Application event log entries, and can also write
 * error entries to that log. GenerateEventLogDb calls OpenDb first, which recreates the table and
 * stores the connection in sqlDb. It then runs four collectors in a fixed order. Each collector
 * scans the whole Application log, filters by source, instance id, entry type and age, and inserts
 * matches through AddRecord or AddExceptionRecord. Dispose releases the connection; after that,
 * CheckDisposed makes OpenDb and the inserts throw.
 */
using System;
using System.Diagnostics;
using System.Collections;

using System.Data.SQLite;
using System.Collections.Generic;

namespace Pellenex.Diagnostics
{
    public class WinEventLog : IDisposable
    {
        /// <summary>
        /// Extract properties and the description string from a windows event.
        /// Returns a tuple where the first item is a dictionary of property:value. [Item1]
        /// The second item is an enumerable of string which are not properties, probably the end of
        /// the message string. [Item2]
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static Tuple<Dictionary<string, string>, IEnumerable<string>> CrackEventLogMessage(string message)
        {
            // Keys compare case-insensitively, so "application" and "Application" share one slot,
            // and a later line with the same name overwrites an earlier one.
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var others = new List<string>();

            // Only '\n' is a separator, so text with CRLF line endings leaves a trailing '\r' on
            // each value and on each entry in others.
            var lines = message.Split('\n');
            foreach (var line in lines)
            {
                // The split is at the first colon, so "Exception Info: System.X: msg" yields the
                // name "Exception Info" and the value " System.X: msg", with its leading space
                // kept.
                var index = line.IndexOf(':');
                if (index != -1)
                {
                    // The name is not trimmed, so a lookup key must match the text before the
                    // colon exactly, apart from case.
                    var name = line.Substring(0, index);
                    var val = line.Substring(index + 1);
                    dict[name] = val;
                }
                else
                    others.Add(line);
            }

            return new Tuple<Dictionary<string, string>, IEnumerable<string>>(dict, others);
        }
        /// <summary>
        /// Write an error to the event log.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorCode"></param>
        public static void WriteEvent(string message, int errorCode)
        {
            using (var WinLog = new EventLog("Application"))
            {
                WinLog.Source = "Application";

                // Transcribe error code.
                errorCode = 28000 + errorCode;

                // Write entry to log.
                WinLog.WriteEntry(message, EventLogEntryType.Error, errorCode);
            }
        }
        /// <summary>
        /// Generate a db containing selected event log messages.
        /// </summary>
        /// <param name="db"></param>
        public void GenerateEventLogDb(string db)
        {
            // Must run before the collectors, since they insert through the sqlDb connection it
            // creates and the table it recreates.
            OpenDb(db);

            // The call order sets the order of the autoincrement eventId values across the four
            // groups of rows.
            AddValvaRoEvents();
            AddNetRuntimeErrors();
            AddOutlookStartupInformation();
            AddOutlookFaultErrors();
            
            sqlDb.Close();
        }

        /// <summary>
        /// Dispose of the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases the db connection.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls no-ops, and a call with disposing false
            // releases nothing.
            if (disposing && !disposed)
            {
                if (sqlDb != null)
                    sqlDb.Dispose();

                disposed = true;
            }
        }

        /// <summary>
        /// Record outlook startup information
        /// </summary>
        void AddOutlookStartupInformation()
        { 
            String Source = "Outlook";
            // Only Information entries from this source and id are kept, and only those generated
            // in the last 7 days.
            int InstanceId = 1073741869;

            using (var WinLog = new EventLog("Application"))
            {
                foreach (EventLogEntry entry in WinLog.Entries)
                {
                    if (entry.InstanceId == InstanceId && entry.EntryType == EventLogEntryType.Information && entry.Source == Source)
                    {
                        // The cutoff is recomputed from local time for every entry, so it moves
                        // slightly during a long scan.
                        if (entry.TimeGenerated > DateTime.Now - TimeSpan.FromDays(7))
                        {
                            AddRecord(entry);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Record valvaro events etc
        /// </summary>
        void AddValvaRoEvents()
        {
            String Source = "Application";
            // The bounds are inclusive, so they match entries written by WriteEvent with codes 200
            // to 299, because WriteEvent also uses the source "Application".
            long FirstInstanceId = 28200;
            long LastInstanceId = 28299;
            int Days = 30;

            using (var WinLog = new EventLog("Application"))
            {
                foreach (EventLogEntry entry in WinLog.Entries)
                {
                    if (entry.InstanceId >= FirstInstanceId && entry.InstanceId <= LastInstanceId && entry.Source == Source)
                    {
                        if (entry.TimeGenerated > DateTime.Now - TimeSpan.FromDays(Days))
                        {
                            AddRecord(entry);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Record application exceptions. 
        /// </summary>
        void AddNetRuntimeErrors()
        {
            const String LogSource = ".NET Runtime";
            const long Id = 1026;

            using (var WinLog = new EventLog("Application"))
            {
                foreach (EventLogEntry entry in WinLog.Entries)
                {
                    if (entry.InstanceId == Id && entry.EntryType == EventLogEntryType.Error && entry.Source == LogSource)
                    {
                        // Crack the record.
                        var dictionary = CrackEventLogMessage(entry.Message).Item1;

                        if (entry.TimeGenerated > DateTime.Now - TimeSpan.FromDays(30))
                        {
                            // AddExceptionRecord reads the "Application" key with the indexer, so
                            // an entry whose message lacks that line throws KeyNotFoundException
                            // and stops GenerateEventLogDb before the connection is closed.
                            AddExceptionRecord(entry, dictionary);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These constants are shared only with AddOutlookFaultErrors and select error entries by
        /// source and instance id.
        /// </summary>
        const String AppErrorSource = "Application Error";
        const long AppErrorId = 1000;

        /// <summary>
        /// Saves Outlook.exe fault errors.
        /// </summary>
        void AddOutlookFaultErrors()
        {
            using (var WinLog = new EventLog("Application"))
            {
                foreach (EventLogEntry entry in WinLog.Entries)
                {
                    if (entry.InstanceId == AppErrorId &&
                        entry.EntryType == EventLogEntryType.Error && 
                        entry.Source == AppErrorSource && 
                        entry.TimeGenerated > DateTime.Now - TimeSpan.FromDays(7))
                    {

                        // The null-or-empty check guards the substring search. The text match
                        // ignores case, and a result other than -1 means the faulting application
                        // line is present.
                        if (!String.IsNullOrEmpty(entry.Message) &&
                            !(entry.Message.IndexOf("Faulting application name: Outlook.exe", StringComparison.OrdinalIgnoreCase) == -1))
                        {
                            AddRecord(entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the db, creates a table if necessary
        /// </summary>
        void OpenDb(String db)
        {
            CheckDisposed();

            // The connection is kept in a field so the insert methods can reuse it until Close or
            // Dispose.
            sqlDb = new SQLiteConnection($"Data Source={db}");
            sqlDb.Open();

            // Dropping the table first discards rows from any earlier run, so the file holds only
            // this run's results.
            var command = new SQLiteCommand(@"DROP TABLE IF EXISTS [Application];

                        CREATE TABLE [Application] (
                        [eventId]           INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT,
                        [timegenerated]     TIMESTAMP NOT NULL,
                        [source]            TEXT,
                        [application]       TEXT NOT NULL,
                        [level]             TEXT NOT NULL,
                        [exceptioninfo]     TEXT,                      
                        [message]           TEXT NOT NULL);", sqlDb);

            // ExecuteScalar runs both statements in the batch, and its return value is not used.
            command.ExecuteScalar();
        }

        /// <summary>
        /// Add an exception record to the db.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="dictionary"></param>
        void AddExceptionRecord(EventLogEntry entry, Dictionary<String, String> dictionary)
        {
            CheckDisposed();

            using (var command = sqlDb.CreateCommand())
            {
                command.CommandText = @"INSERT OR IGNORE INTO Application 
                    (timegenerated, source, application, level, exceptioninfo, message) 
                    VALUES(@timegenerated, @source, @application, @level, @exceptioninfo, @message) ";

                command.Parameters.AddWithValue("@timegenerated", entry.TimeGenerated);
                command.Parameters.AddWithValue("@source", entry.Source);
                string exceptionInfo;
                // If the key is missing, exceptionInfo stays null and is stored as DBNull below.
                dictionary.TryGetValue("Exception Info", out exceptionInfo);
                // Unlike the TryGetValue above, the indexer throws when the parsed message has no
                // "Application" line.
                command.Parameters.AddWithValue("@application", dictionary["Application"]);
                command.Parameters.AddWithValue("@level", entry.EntryType.ToString());
                // The cast to object lets the null-coalescing operator pick between a string and
                // DBNull.Value.
                command.Parameters.AddWithValue("@exceptioninfo", (object)exceptionInfo ?? DBNull.Value);
                command.Parameters.AddWithValue("@message", entry.Message);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Add a record to the db
        /// </summary>
        /// <param name="entry"></param>
        void AddRecord(EventLogEntry entry)
        {
            CheckDisposed();

            using (var command = sqlDb.CreateCommand())
            {
                command.CommandText = @"INSERT OR IGNORE INTO Application 
                    (timegenerated, application, source, level, message) 
                    VALUES(@timegenerated, @application, @source, @level, @message) ";

                command.Parameters.AddWithValue("@timegenerated", entry.TimeGenerated);
                // The application column is NOT NULL, so these rows store the event source in it;
                // exceptioninfo is left out and stays NULL.
                command.Parameters.AddWithValue("@application", entry.Source);
                command.Parameters.AddWithValue("@source", entry.Source);
                command.Parameters.AddWithValue("@level", entry.EntryType.ToString());
                command.Parameters.AddWithValue("@message", entry.Message);

                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Throws if the object has been disposed
        /// </summary>
        void CheckDisposed()
        {
            // Called at the start of OpenDb and of both insert methods, so no work runs on a
            // disposed instance.
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        /// <summary>
        /// Track disposed state.
        /// </summary>
        bool disposed;

        /// <summary>
        /// Db
        /// </summary>
        private SQLiteConnection sqlDb;
    }
}
