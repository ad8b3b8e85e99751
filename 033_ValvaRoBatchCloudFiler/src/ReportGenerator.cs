/*
 * Builds a plain-text report for a finished batch and opens it with the shell. Migrations are
 * split by status into Succeeded, Failed and New. Succeeded and failed items are grouped by their
 * StatusInfo text, with the largest group first, and each group becomes one line giving the text
 * and its count. Failed items whose text marks them missing or corrupted are only counted. New
 * items are listed by id. A summary block of totals and batch settings comes first, followed by
 * the three sections.
 */
using Common.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace ValvaRo.BatchCloudFiler
{
    internal class ReportGenerator
    {
        /// <summary>
        /// Worked out once per process, in a BatchCloudFiler subfolder of the user's temp
        /// directory.
        /// </summary>
        static string _reportFolder = Path.Combine(Path.GetTempPath(), "BatchCloudFiler");

        internal void GenerateReport(Batch batch)
        {
            // The name carries the batch id and both protocols, so each batch and protocol pair
            // gets its own file, which is overwritten on the next run.
            string file = Path.Combine(_reportFolder, " Migration Report for Batch " + batch.Id.ToString() + " - " + batch.ExportProtocol.ToString() + " to " + batch.ImportProtocol.ToString() + ".txt");

            int filedTotal = 0, 
                filedDots = 0, 
                attempted = 0, 
                attemptedDots = 0,
                attemptedMissing = 0,
                attemptedCorrupted = 0,
                notAttempted = 0;

            StringBuilder filedLog = new StringBuilder(""), 
                attemptedLog = new StringBuilder(""), 
                notAttemptedLog = new StringBuilder(""), 
                batchDetails = new StringBuilder("");
            
            // filedTotal counts every succeeded migration, including ones that share the same
            // StatusInfo.
            List<Migration> sortedItems = batch.MigrationList.Where(m => m.Status == MigrationStatus.Succeeded).ToList();
            filedTotal = sortedItems.Count;
            if (sortedItems.Count > 0)
            {
                // Groups are ordered by size, so equal texts sit next to each other and the most
                // common text comes first. For example, texts A, B, A, A become A, A, A, B.
                sortedItems = sortedItems
                    .GroupBy(m => m.StatusInfo)
                    .OrderByDescending(g => g.Count())
                    .SelectMany(g => g)
                    .ToList();

                string current = sortedItems[0].StatusInfo;
                int currentCount = 0;
                for (int s = 0; s < sortedItems.Count; s++)
                {
                    if (sortedItems[s].StatusInfo == current)
                    {
                        currentCount++;
                        // filedDots counts every repeat after a group's first item. In the A, A,
                        // A, B example it ends at 2.
                        if (currentCount > 1) filedDots++;
                    }
                    else
                    {
                        // A new text means the previous group is finished, so its line is written
                        // and counting restarts at 1 for the new text.
                        filedLog.Append(current).Append(" - ").Append(currentCount).AppendLine(" occurrences.");
                        current = sortedItems[s].StatusInfo;
                        currentCount = 1;
                    }
                    // The last group has no following text to trigger its line, so it is written
                    // here. In the example this gives "A - 3" and then "B - 1".
                    if (s == sortedItems.Count - 1)
                    {
                        filedLog.Append(current).Append(" - ").Append(currentCount).AppendLine(" occurrences.");
                    }
                }
            }

            sortedItems = batch.MigrationList.Where(m => m.Status == MigrationStatus.Failed).ToList();
            attempted = sortedItems.Count;

            // Walks backwards so that RemoveAt shifts only entries already visited. Corrupted is
            // checked first, so text containing both markers counts as corrupted.
            for (int s = sortedItems.Count - 1; s > -1; s--)
            {
                // The verbatim string matches a double quote followed directly by Corrupted.
                // Missing below works the same way.
                if (sortedItems[s].StatusInfo.Contains(@"""Corrupted"))
                {
                    attemptedCorrupted++;
                    sortedItems.RemoveAt(s);
                }
                else if (sortedItems[s].StatusInfo.Contains(@"""Missing"))
                {
                    attemptedMissing++;
                    sortedItems.RemoveAt(s);
                }
            }

            // Only failures that are neither missing nor corrupted reach this grouping. It repeats
            // the succeeded logic without counting repeats.
            if (sortedItems.Count > 0)
            {
                sortedItems = sortedItems
                    .GroupBy(m => m.StatusInfo)
                    .OrderByDescending(g => g.Count())
                    .SelectMany(g => g)
                    .ToList();
                string current = sortedItems[0].StatusInfo;
                int currentCount = 0;
                for (int s = 0; s < sortedItems.Count; s++)
                {
                    if (sortedItems[s].StatusInfo == current)
                    {
                        currentCount++;
                    }
                    else
                    {
                        attemptedLog.Append(current).Append(" - ").Append(currentCount).AppendLine(" occurences.");
                        current = sortedItems[s].StatusInfo;
                        currentCount = 1;
                    }
                    if (s == sortedItems.Count - 1)
                    {
                        attemptedLog.Append(current).Append(" - ").Append(currentCount).AppendLine(" occurences.");
                    }
                }
            }

            // New migrations are listed one per line by ItemId with no count, and notAttempted
            // ends equal to the list size.
            sortedItems = batch.MigrationList.Where(m => m.Status == MigrationStatus.New).ToList();
            if (sortedItems.Count > 0)
            {
                foreach (Migration migration in sortedItems)
                {
                    notAttemptedLog.Append(migration.ItemId).AppendLine(" - ");
                    notAttempted++;
                }
            }

            // Any export protocol other than the public folder one is labelled as a shared
            // mailbox.
            string exportProtocol = batch.ExportProtocol == ExportProtocol.ExchangePublicFolderEWS ? "Exchange Public Folder" : "Exchange Shared Mailbox";

            batchDetails.Append("Filed emails: ").AppendLine(filedTotal.ToString());
            batchDetails.Append("Multiple-occurred emails: ").AppendLine(filedDots.ToString());
            batchDetails.Append("Missing emails: ").AppendLine(attemptedMissing.ToString());
            batchDetails.Append("Corrupted emails: ").AppendLine(attemptedCorrupted.ToString());
            // attempted was counted before missing and corrupted items were removed, so this total
            // includes them.
            batchDetails.Append("Total filing issues: ").AppendLine(attempted.ToString());
            batchDetails.Append("Unattempted: ").AppendLine(notAttempted.ToString());
            batchDetails.Append("Export Protocol: ").AppendLine(exportProtocol);
            batchDetails.Append("Export Location: ").AppendLine(batch.ExportLocation.ToString());
            batchDetails.Append("Import Protocol: ").AppendLine(batch.ImportProtocol.ToString());
            batchDetails.Append("Import Location: ").AppendLine(batch.ImportLocation.ToString());
            batchDetails.Append("Migration Created: ").AppendLine(batch.DateCreated.ToString());
            batchDetails.Append("Migration Completed: ").AppendLine(batch.DateCompleted.ToString());
            batchDetails.Append("Folder Hierarchy: ").AppendLine(batch.RetainHierarchy ? "Duplicated" : "Flat");

            // Passing false overwrites an existing report instead of appending to it.
            using (StreamWriter streamWriter = new StreamWriter(file, false))
            {
                streamWriter.WriteLine("Summary:");
                streamWriter.WriteLine(batchDetails.ToString());
                streamWriter.WriteLine();

                streamWriter.WriteLine("Filed unique and duplicates:");
                // An empty section prints None plus a newline, so its spacing matches a filled
                // log, whose lines already end in newlines.
                streamWriter.WriteLine(filedLog.Length == 0 ? "None" + Environment.NewLine : filedLog.ToString());
                streamWriter.WriteLine();

                streamWriter.WriteLine("Failed to file:");
                streamWriter.WriteLine(attemptedLog.Length == 0 ? "None" + Environment.NewLine : attemptedLog.ToString());
                streamWriter.WriteLine();

                streamWriter.WriteLine("Remaining:");
                streamWriter.WriteLine(notAttemptedLog.Length == 0 ? "None" + Environment.NewLine : notAttemptedLog.ToString());
                streamWriter.WriteLine();
            }
            // The path goes through SanitizeFilePath with .txt as the only allowed extension
            // before it is handed to the shell.
            string reportFilePath = ProcessSanitizer.SanitizeFilePath(file, new string[] { ".txt" }, "reportFile");

            // UseShellExecute opens the report in whatever application the system has associated
            // with .txt files.
            Process.Start(new ProcessStartInfo
            {
                FileName = reportFilePath,
                UseShellExecute = true
            });
        }
    }
}
