/*
 * Drives a dialog that appends the entered text as a subfolder to each selected filing location's
 * path. The start command swaps the buttons and runs a BackgroundWorker over the editor grid's
 * selected items. For each location whose directory exists, the worker combines the trimmed text
 * onto the path, creates the folder if it is missing and stores the new path. Locations whose
 * directory is missing are counted as skipped. Progress arrives in whole percents. On completion
 * the close button is shown, the editor is saved if AutoSave is on and changes were flagged, and
 * the counts are reported.
 */
using System;
using System.ComponentModel;
using System.IO;

using System.Windows.Input;
using System.Windows;
using System.Collections;

using Pellenex.Wpf.Themes.CustomWindow;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Workflow;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Workflow
{
  internal class AppendAndCreateWindowViewModel : WindowViewModel
  {
    #region PROPERTIES

    /// <summary>
    /// When true, a run that finishes without error or cancellation saves the editor if any
    /// location changed.
    /// </summary>
    public bool AutoSave { get; set; } = true;

    Editor Editor { get;}
    Window Window { get; }


    /// <summary>
    /// Created anew on each start. The cancel command reads it, so cancel expects start to have run
    /// first.
    /// </summary>
    BackgroundWorker _worker;

    string _enteredText = "";
    public string EnteredText
    {
      get { return _enteredText; }
      set
      {
        _enteredText = value;
        RaisePropertyChanged("EnteredText");

        // Start is enabled only when the text has a non-whitespace character: "  " disables it, "
        // A" enables it.
        StartEnabled = !string.IsNullOrWhiteSpace(_enteredText);
      }
    }

    int _percentOfLocationsProcessed;
    public int PercentOfLocationsProcessed
    {
      get { return _percentOfLocationsProcessed; }
      set
      {
        _percentOfLocationsProcessed = value;
        RaisePropertyChanged("PercentOfLocationsProcessed");
      }
    }

    /// <summary>
    /// Written on the worker thread and read by the completion handler for the report label.
    /// </summary>
    int _numberOfLocationsAppended = 0;
    int _numberOfLocationsSkipped = 0;

    string _updateLabelText = "Awaiting input...";
    public string UpdateLabelText
    {
      get { return _updateLabelText; }
      set
      {
        _updateLabelText = value;
        RaisePropertyChanged("UpdateLabelText");
      }
    }

    string _reportLabelText = "";
    public string ReportLabelText
    {
      get { return _reportLabelText; }
      set
      {
        _reportLabelText = value;
        RaisePropertyChanged("ReportLabelText");
      }
    }

    bool _showStartButton = true;
    public bool ShowStartButton
    {
      get { return _showStartButton; }
      set
      {
        _showStartButton = value;
        RaisePropertyChanged("ShowStartButton");
      }
    }

    bool _showCancelButton = false;
    public bool ShowCancelButton
    {
      get { return _showCancelButton; }
      set
      {
        _showCancelButton = value;
        RaisePropertyChanged("ShowCancelButton");
      }
    }

    bool _showCloseButton = false;
    public bool ShowCloseButton
    {
      get { return _showCloseButton; }
      set
      {
        _showCloseButton = value;
        RaisePropertyChanged("ShowCloseButton");
      }
    }

    bool _uiEnabled = true;
    public bool UIEnabled
    {
      get { return _uiEnabled; }
      set
      {
        _uiEnabled = value;
        RaisePropertyChanged("UIEnabled");
      }
    }

    /// <summary>
    /// Set by the worker when it sees a pending cancellation. It selects the "Cancelled." status on
    /// completion.
    /// </summary>
    bool _cancelled = false;

    bool _startEnabled = false;
    public bool StartEnabled
    {
      get { return _startEnabled; }
      set
      {
        _startEnabled = value;
        RaisePropertyChanged("StartEnabled");
      }
    }

    #endregion


    #region INITIALIZATION

    public AppendAndCreateWindowViewModel(Window window, Editor editor) 
      : base(window, "Append & Create", true)
    {
      this.Editor = editor;
      this.Window = window;
    }

    #endregion
    

    #region COMMANDS

    public ICommand StartProcessCommand
    {
      get
      {
        // Switches the buttons and disables the inputs before the worker starts. The grid's live
        // selection list is passed as the worker argument.
        return new RelayCommand<object>(e =>
        {
          ShowStartButton = false;
          ShowCancelButton = true;
          UpdateLabelText = "Processing...";
          UIEnabled = false;
          _worker = new BackgroundWorker();
          _worker.WorkerSupportsCancellation = true;
          _worker.WorkerReportsProgress = true;
          _worker.DoWork += Worker_DoWork;
          _worker.ProgressChanged += Worker_ProgressChanged;
          _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
          _worker.RunWorkerAsync(Editor.TabItem.GridView.SelectedItems);
        },
        e =>
        {
          // Start can run only while the editor's grid exists and has at least one selected row.
          return (Editor.TabItem.GridView != null && Editor.TabItem.GridView.SelectedItems.Count > 0);
        });
      }
    }

    public ICommand CancelProcessCommand
    {
      get
      {
        return new RelayCommand<object>(e =>
        {
          // CancelAsync only requests a stop. DoWork checks for it before each item, so the item
          // in progress finishes first.
          if (_worker.IsBusy)
          {
            _worker.CancelAsync();
          }
        });
      }
    }

    public ICommand CloseCommand
    {
      get
      {
        return new RelayCommand<object>(e =>
        {
          this.Window.Close();
        });
      }
    }

    #endregion


    #region BACKGROUND WORKER METHODS

    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = sender as BackgroundWorker;
      IList items = (IList)e.Argument;

      int currentReportedPercent = 0;

      for (int i = 0; i < items.Count; i++)
      {
        // Each selected entry is expected to be an EditableFilingLocation.
        EditableFilingLocation item = items[i] as EditableFilingLocation;

        if (!worker.CancellationPending)
        {
          // Spaces and slashes are trimmed from both ends so Path.Combine treats the text as a
          // relative segment. For example, path C:\Files with text " /Archive\ " gives
          // C:\Files\Archive.
          string newPath = Path.Combine(item.Path, EnteredText.Trim(' ', '/', '\\'));

          // Only locations whose directory exists now are changed. Others keep their path and
          // count as skipped.
          if (Directory.Exists(item.Path))
          {
            if (!Directory.Exists(newPath))
            {
              DirectoryInfo info = Directory.CreateDirectory(newPath);
              item.Path = info.FullName;
            }
            else
            {
              item.Path = newPath;
            }

            _numberOfLocationsAppended++;
            // Flags the editor so the completion handler's auto-save runs.
            Editor.IsSaveRequired = true;
          }
          else
          {
            _numberOfLocationsSkipped++;
          }

          // Percent done after item i, floored. With 3 items this gives 33, 66 and 100. Progress
          // is raised only when the whole percent rises, so long lists don't raise one event per
          // item.
          var completion = Math.Floor(((i+1) * 100 / (double)items.Count));

          if (completion > currentReportedPercent)
          {
            currentReportedPercent = (int)completion;
            worker.ReportProgress((currentReportedPercent));
          }
        }
        else
        {
          // After a cancellation request, every remaining iteration only re-marks the run as
          // cancelled.
          e.Cancel = true;
          _cancelled = true;
        }
      }
    }

    private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // BackgroundWorker raises this on the thread that started it, here the UI thread, so the
      // bound value can be set directly.
      PercentOfLocationsProcessed = e.ProgressPercentage;
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      ShowCancelButton = false;
      ShowCloseButton = true;

      BackgroundWorker worker = sender as BackgroundWorker;
      worker.Dispose();

      // An exception thrown in DoWork arrives here as e.Error. Its message becomes the status and
      // no save happens.
      if (e.Error != null)
      {
        UpdateLabelText = "Error: " + e.Error.Message;
      }
      else if (!_cancelled)
      {
        if (AutoSave)
        {
          if (Editor.IsSaveRequired)
          {
            Editor.Save();
          }
        }

        UpdateLabelText = "Append and create completed.";
      }
      else
      {
        UpdateLabelText = "Cancelled.";
      }

      // The counts are shown in every outcome, covering the items handled before any error or
      // cancellation.
      ReportLabelText = "Appended: " + _numberOfLocationsAppended.ToString() + "   Skipped: "+ _numberOfLocationsSkipped.ToString();
    }

    #endregion
  }
}
