using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Pellenex.Diagnostics;
using Xunit;

namespace ValvaRo.Tests
{
    public class DiagnosticsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "diag-" + Guid.NewGuid().ToString("N"));

        public DiagnosticsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private static List<string> Read(string path, string sql)
        {
            var rows = new List<string>();
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var fields = new string[reader.FieldCount];
                        for (int i = 0; i < fields.Length; i++)
                            fields[i] = Convert.ToString(reader[i]);
                        rows.Add(string.Join("|", fields));
                    }
                }
            }
            return rows;
        }

        [Fact]
        public void Logger_WritesReportsToItsProcessLogDatabase()
        {
            // The file name and place are the Logger's own: a unique name keeps this run's file apart, and it is removed after.
            string name = "test" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "brineLix", "ValvaRo", "Logs",
                "ODL-" + Process.GetCurrentProcess().ProcessName + "-" + name + ".s3db");
            try
            {
                using (var logger = new Logger(name))
                {
                    logger.Log("Filed", "item-1", ReportLevelType.Warning);
                    logger.Log("Upload", new InvalidOperationException("outer", new IOException("inner")), ReportLevelType.Error);
                }

                var rows = Read(path, "SELECT ReportLevel, Message, Data FROM Messages ORDER BY MessageId");
                Assert.Equal("Info|Process|" + Process.GetCurrentProcess().ProcessName, rows[0]);
                Assert.Equal("Warning|Filed|item-1", rows[1]);
                Assert.StartsWith("Error|Upload: exception|1. outer\n2. ", rows[2]);
                Assert.StartsWith("Error|Upload: exception|3. inner\n4. ", rows[3]);
                Assert.Equal(4, rows.Count);
                Assert.Contains(nameof(Logger_WritesReportsToItsProcessLogDatabase),
                    Read(path, "SELECT Context FROM Messages WHERE Message = 'Filed'")[0]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DatabaseLogger_KeepsLevelsBelowInfoOnlyWhenDebugging()
        {
            string path = Path.Combine(folder, "levels.s3db");
            using (var logger = new DatabaseLogger(path, TimeSpan.FromHours(1), 7))
            {
                logger.Log(new Report(ReportLevelType.Detail, "ctx", PrivacyLevelType.Open, "dropped", null));
                logger.Log(new Report(ReportLevelType.Information, "ctx", PrivacyLevelType.Open, "kept", null));
                logger.Debugging = true;
                logger.Log(new Report(ReportLevelType.Detail, "ctx", PrivacyLevelType.Open, "debug kept", null));
            }

            Assert.Equal(new[] { "kept", "debug kept" }, Read(path, "SELECT Message FROM Messages ORDER BY MessageId"));
        }

        [Fact]
        public void DatabaseLogger_ErrorFlushesTheBufferAtOnce()
        {
            string path = Path.Combine(folder, "flush.s3db");
            using (var logger = new DatabaseLogger(path, TimeSpan.FromHours(1), 7))
            {
                logger.Log(new Report(ReportLevelType.Warning, "ctx", PrivacyLevelType.Open, "queued", null));
                // A report without text does not cost the flush the reports around it.
                logger.Log(new Report(ReportLevelType.Warning, null, PrivacyLevelType.Open, null, null, null));
                Assert.False(File.Exists(path));

                logger.Log(new Report(ReportLevelType.Exception, "ctx", PrivacyLevelType.Open, "failed", null));
                Assert.Equal(new[] { "queued", "", "failed" }, Read(path, "SELECT Message FROM Messages ORDER BY MessageId"));
            }
        }

        [Fact]
        public void DatabaseLogger_ErrorViewsSelectByLevel()
        {
            string path = Path.Combine(folder, "views.s3db");
            using (var logger = new DatabaseLogger(path, TimeSpan.FromHours(1), 7))
            {
                logger.Log(DateTime.UtcNow.AddDays(-2), new Report(ReportLevelType.Error, "ctx", PrivacyLevelType.Open, "old error", null));
                logger.Log(new Report(ReportLevelType.Info, "ctx", PrivacyLevelType.Open, "info", null));
                logger.Log(new Report(ReportLevelType.Warning, "ctx", PrivacyLevelType.Open, "warning", null));
                logger.Log(new Report(ReportLevelType.Error, "ctx", PrivacyLevelType.Open, "error", null));
                logger.Log(new Report(ReportLevelType.Critical, "ctx", PrivacyLevelType.Open, "critical", null));
            }

            Assert.Equal(new[] { "critical" }, Read(path, "SELECT Message FROM AllCriticalMessages"));
            Assert.Equal(new[] { "old error", "error", "critical" }, Read(path, "SELECT Message FROM AllErrorMessages ORDER BY MessageId"));
            Assert.Equal(new[] { "error", "critical" }, Read(path, "SELECT Message FROM TodaysErrorMessages ORDER BY MessageId"));
            Assert.Equal(new[] { "warning", "error", "critical" }, Read(path, "SELECT Message FROM TodaysWarningMessages ORDER BY MessageId"));
        }

        [Fact]
        public void DatabaseLogger_FirstFlushPurgesRowsOlderThanThreshold()
        {
            string path = Path.Combine(folder, "purge.s3db");
            using (var logger = new DatabaseLogger(path, TimeSpan.FromHours(1), 7))
            {
                logger.Log(DateTime.UtcNow.AddDays(-8), new Report(ReportLevelType.Info, "ctx", PrivacyLevelType.Open, "stale", null));
                logger.Log(DateTime.UtcNow.AddDays(-6), new Report(ReportLevelType.Info, "ctx", PrivacyLevelType.Open, "recent", null));
            }

            using (var logger = new DatabaseLogger(path, TimeSpan.FromHours(1), 7))
            {
                logger.Flush();
            }

            Assert.Equal(new[] { "recent" }, Read(path, "SELECT Message FROM Messages"));
        }

        [Fact]
        public void DatabaseLogger_PopulateFromAddsTheSourceRowsToALogThatHasRows()
        {
            string source = Path.Combine(folder, "source.s3db"), target = Path.Combine(folder, "target.s3db");
            using (var logger = new DatabaseLogger(source, TimeSpan.FromHours(1), 7))
            {
                logger.Log(new Report(ReportLevelType.Warning, "ctx", PrivacyLevelType.Open, "from source", null));
            }

            using (var logger = new DatabaseLogger(target, TimeSpan.FromHours(1), 7))
            {
                logger.Log(new Report(ReportLevelType.Warning, "ctx", PrivacyLevelType.Open, "in target", null));
                logger.PopulateFrom(source, 10);
            }

            Assert.Equal(new[] { "in target", "from source" }, Read(target, "SELECT Message FROM Messages ORDER BY MessageId"));
        }
    }
}
