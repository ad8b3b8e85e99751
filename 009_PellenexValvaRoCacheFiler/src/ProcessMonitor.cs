/*
 * Takes one snapshot of a named process and appends it as a CSV row to a weekly log under the
 * local application data folder. Before writing, it deletes old logs through Cleanup. Monitor
 * works out the year and the week number; weeks start on Monday, and week 1 is the first week with
 * four days in the new year. It then classifies the process state and fills a
 * ProcessMonitorRecord, whose properties become the CSV columns.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Pellenex.ValvaRo.CacheFiler
{
    public class ProcessMonitor
    {
        public static void Monitor(string processName)
        {
            // The year is the calendar year, but the week follows the four-day rule. So in the
            // first days of January the file name can pair the new year with week 52 or 53.
            int year = CultureInfo.CurrentCulture.Calendar.GetYear(System.DateTime.Now);
            int weekNumber = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(System.DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var logDir = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brineLix", "ValvaRo", "Process Monitor");
            var logPath = System.IO.Path.Combine(logDir, string.Format("{0}_{1}-{2}.csv", processName, year, weekNumber));

            // Created before Cleanup runs, because enumerating a missing directory would throw.
            Directory.CreateDirectory(logDir);

            Cleanup(processName);

            Process[] processes = Process.GetProcessesByName(processName);
            // Every branch below replaces "invalid", so that text never reaches the log.
            var processMonitor = new ProcessMonitorRecord { Time = System.DateTime.Now, Status = "invalid" };

            // Zero matches or several matches are logged without any figures. Only a single
            // process that has not exited gets its counters.
            if (processes == null || processes.Length == 0)
            {
                processMonitor.Status = "not found";
            }
            else if (processes.Length > 1)
            {
                processMonitor.Status = "multiple processes";
            }
            else
            {
                if (!processes[0].HasExited)
                {
                    var process = processes[0];
                    // Refresh drops cached process information, so Responding and the memory
                    // figures are current.
                    process.Refresh();

                    if (process.Responding)
                    {
                        processMonitor.Status = "running";
                    }
                    else
                    {
                        processMonitor.Status = "not responding";
                    }

                    processMonitor.StartTime = process.StartTime;

                    processMonitor.WorkingSet64 = process.WorkingSet64;

                    processMonitor.Id = process.Id;

                    processMonitor.VirtualMemorySize64 = process.VirtualMemorySize64;

                    processMonitor.PagedMemorySize64 = process.PagedMemorySize64;

                    processMonitor.TotalProcessorTime = process.TotalProcessorTime;

                    processMonitor.PeakPagedMem = process.PeakPagedMemorySize64;

                    processMonitor.PeakVirtualMem = process.PeakVirtualMemorySize64;

                    processMonitor.PeakWorkingSet = process.PeakWorkingSet64;

                }
                else
                {
                    processMonitor.Status = "has exited";
                }
            }


            // The header is written only when the file is new. Each weekly file therefore has one
            // header followed by one row per call.
            var writeHeader = !File.Exists(logPath);

            using (StreamWriter file = new StreamWriter(logPath, true))
            using (var csv = new CsvWriter(file))
            {
                csv.Configuration.HasHeaderRecord = writeHeader;
                csv.WriteRecords(new List<ProcessMonitorRecord> { processMonitor });
            }
        }

        /// <summary>
        /// Its property names become the CSV header. Counters not set for a missing, duplicated or
        /// exited process are written as their default values.
        /// </summary>
        private class ProcessMonitorRecord
        {
            public DateTime Time { get; set; }

            public long Id { get; set; }

            public string Status { get; set; }

            public DateTime StartTime { get; set; }

            public long WorkingSet64 { get; set; }

            public long VirtualMemorySize64 { get; set; }

            public long PagedMemorySize64 { get; set; }

            public long PeakWorkingSet { get; set; }

            public long PeakVirtualMem { get; set; }

            public long PeakPagedMem { get; set; }

            public TimeSpan TotalProcessorTime { get; set; }
        }

        /// <summary>
        /// Deletes the processmonitor-*.csv files in the parent folder. It then keeps only this
        /// process's weekly files from the current year and from the previous year's later weeks,
        /// so about one year of history remains. Names that do not fit the pattern are deleted too.
        /// </summary>
        private static void Cleanup(string processName)
        {
            int year = CultureInfo.CurrentCulture.Calendar.GetYear(System.DateTime.Now);
            int weekNumber = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(System.DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var logDir = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brineLix", "ValvaRo", "Process Monitor");

            // each console app has its own arbitrary guid based rolling log, delete those
            foreach (var file in Directory.EnumerateFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brineLix", "ValvaRo"), "processmonitor-*.csv"))
            {
                File.Delete(file);
            }

            // weekly files of the current year and of the remaining weeks of the previous year are kept
            // all other files are deleted
            string filePattern = processName + "_(\\d{4})-(\\d{1,2}).csv";
            // Groups 1 and 2 capture the year and the week, so a successful match always has three
            // groups.
            var fileRegex = new Regex(filePattern);
            var expectedPrefix = string.Format("{0}_{1}", processName, year);

            foreach (var file in Directory.EnumerateFiles(logDir, processName + "*.csv"))
            {
                var fileName = Path.GetFileName(file);
                var match = fileRegex.Match(fileName);
                var keep = false;

                if (match.Success && match.Groups.Count == 3)
                {
                    // Parsing cannot fail here, because both groups hold only digits.
                    int fileYear = int.Parse(match.Groups[1].Value);
                    int fileWeek = int.Parse(match.Groups[2].Value);

                    if (fileYear == year)
                    {
                        keep = true;
                    }

                    // Weeks are compared across years. For example, in week 10, last year's week
                    // 11 is kept and last year's week 10 is deleted.
                    if (fileYear == year - 1 && fileWeek > weekNumber)
                    {
                        keep = true;
                    }
                }

                if (!keep)
                {
                    File.Delete(file);
                }
            }


        }
    }
}
