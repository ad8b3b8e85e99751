/*
 * Starts the search application by creating a database logger that every static member shares,
 * then running a startup controller whose announcements are written to that log. It then checks a
 * shared-memory protection code. When the check passes but the index migrator reports that it is
 * running, the user sees the migration progress and the program returns; otherwise the search form
 * opens with any command-line argument. When the check fails, an error box is shown instead.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Cyredor;
using Cyredor.Search;
using ValvaRo.Search.Utilities;
using MmSearch.Properties;
using Pellenex.Diagnostics;
using DatabaseLogger = Pellenex.Diagnostics.DatabaseLogger;
using Pellenex.ValvaRo.Indexer.Components;
using Pellenex.UserInterface;
using Common.Registry;
using SearchUtilities.Utility;

namespace MmSearch
{
  internal static class Program
  {
    /// <summary>
    /// Created by CreateLogger before Main's try block, so the finally block disposes it once the
    /// try has been entered; the static handlers below all write through it.
    /// </summary>
    private static DatabaseLogger logger;

    public static bool Debugging
    {
      get { return PrereleaseSettings.Debug; }
    }

    /// <summary>
    /// Pushes a changed prerelease debug setting into the live logger, which otherwise keeps the
    /// value it read at startup.
    /// </summary>
    public static void UpdateDebugMode()
    {
      logger.Debugging = Debugging;
    }

    [STAThread]
    public static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      CreateLogger();

      try
      {
        Assembly assembly = Assembly.GetExecutingAssembly();
        using (var controller = new StartupController("ValvaRo", assembly))
        {
          controller.Announce += RelayAnnounce;
          controller.Start();

          if (ProtectionValid)
          {
            Cyredor.Search.Index indexData = ValvaRo.Search.Utilities.Index.Create();
            string migrationStatus = null;

            if (Running("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4") && IsIndexMigratorRunning(indexData, out migrationStatus))
            {
              // While the index is being migrated, display a message and exit.
              Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(migrationStatus, "ValvaRo",
                Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Warning);
              return;
            }

            RunSearchForm(indexData, args);
          }
          else
          {
            CustomMessageBox.Show(Resources.ValvaRoCaption, Resources.NewInstanceError, Resources.NewInstanceSolution);
            logger.Log(new Report(ReportLevelType.Debug, "MmSearch.Program", PrivacyLevelType.System, "Unable to open Search", null));
          }
        }
      }
      finally
      {
        logger.Dispose();
      }
    }

    /// <summary>
    /// Opens the search form for the command line. Kept out of Main, so that Main and its checks
    /// load before any of the form's types are needed.
    /// </summary>
    private static void RunSearchForm(Cyredor.Search.Index indexData, string[] args)
    {
      var searchForm = new MMSearchForm(indexData);

      // Only the second argument is read. Text starting with Location: (in any case) selects the
      // location given by the part between the first and second colon, so Location:abc selects
      // abc; anything else becomes the quick-search text.
      if (args.Length == 2 && !string.IsNullOrEmpty(args[1]))
      {
        if (!args[1].StartsWith("Location:", StringComparison.OrdinalIgnoreCase))
        {
          searchForm.QuickSearchParameter = args[1];
        }
        else
        {
          string[] parameters = args[1].Split(':');
          searchForm.SelectedLocationGuiD = parameters[1];
        }
      }
      searchForm.Announce += RelayAnnounce;
      Application.Run(searchForm);
    }

    private static bool IsIndexMigratorRunning(Cyredor.Search.Index indexData, out string migrationStatus)
    {
      var running = false;
      migrationStatus = string.Empty;

      // The index location's communication directory holds the serialized statistics; a null
      // result counts as not running.
      var indexCommunicator = new DataCommunicator(((ValvaRo.Search.Utilities.IndexLocation) indexData.Location).CommunicationDirectory);
      var indexStatistics = (IndexStatistics) indexCommunicator.Deserialize();
      if (indexStatistics != null && indexStatistics.MigratorRunning)
      {
        running = true;
        // Progress is the document counter divided by the total as a double, or 0 before the
        // import phase starts. For example, 250 of 1000 gives 0.25, which the P0 format shows as
        // 25 % in the current culture's style.
        var migrationProgress = !indexStatistics.MigratorImportRunning
          ? 0
          : (double) indexStatistics.MigratingIndexDocumentCounter/indexStatistics.MigratingIndexDocumentCount;

        migrationStatus = string.Format("{0} \n{1} ({2, 2:P0} {3}).",
          Properties.Resources.IndexMigrationInProgress, Properties.Resources.TryAgainInFewMinutes,
          migrationProgress, Properties.Resources.LabelComplete);
        logger.Log(new Report(
          ReportLevelType.Information, 
          "MmSearch.Program", 
          PrivacyLevelType.System, 
          migrationStatus,
          null));
      }

      return running;
    }

    private static void CreateLogger()
    {
      var logFolderPath = Path.Combine(new[]
      {
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "brineLix",
        "ValvaRo",
        "Logs",
        "Search.s3db"
      });
      logger = new DatabaseLogger(logFolderPath, new TimeSpan(0, 0, 30), 7);
      logger.MessageLogged += Logger_MessageLogged;
      logger.Debugging = Debugging;
    }

    private static void RelayAnnounce(object sender, ReportEventArgs e)
    {
      logger.Log(e.Message);
    }

    private static void Logger_MessageLogged(object sender, TimedReportEventArgs e)
    {
      // Flushing first writes pending entries to the database before the line is traced. The
      // format reorders the fields to time, level, privacy, thread, context and text, adding data
      // in parentheses when present, e.g. 14:02:11: Information: System: Main: MmSearch.Program:
      // text.
      if (logger.Debugging)
      {
        logger.Flush();

        DateTime time = e.Time;
        Report message = e.Message;
        ReportLevelType reportLevel = message.ReportLevel;
        string context = message.Context;
        PrivacyLevelType privacyLevel = message.PrivacyLevel;
        string text = message.Message;
        string data = message.Data;
        string threadName = message.ThreadName;
        
        var current = CultureInfo.CurrentCulture;
        string output;
        
        if (data != null)
          output = string.Format(current, "{0}: {2}: {4}: {5}: {1}: {3} ({6})",
                                 time.ToString("T", current), context,
                                 reportLevel.ToString("G"), text,
                                 privacyLevel.ToString("G"), threadName, data);
        else 
          output = string.Format(current, "{0}: {2}: {4}: {5}: {1}: {3}",
                                 time.ToString("T", current), context,
                                 reportLevel.ToString("G"), text,
                                 privacyLevel.ToString("G"), threadName);

        Trace.WriteLine(output);
      }
    }

    /// <summary>
    /// Returns whether the shared-memory protection for the given code is valid; ProtectionValid
    /// calls this with a fixed code.
    /// </summary>
    public static bool Running(string code)
    {
      return ProtectionHelper.isSharedMemoryProtectionValid(code);
    }

    private static bool ProtectionValid
    {
      get { return Running("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4"); }
    }
  }
}
