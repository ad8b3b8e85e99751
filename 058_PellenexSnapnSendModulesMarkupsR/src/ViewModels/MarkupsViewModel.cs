/*
 * Keeps an observable list of repository markup files and lets the user delete or open the
 * selected ones. A background worker fills the list through the UI dispatcher, pairing each markup
 * with a preview image that has the same base name. Later, FileSavedToRepositoryEvent refreshes an
 * existing entry or appends a new one. On exit, if the cache-limit setting asks for it, markups
 * past a time or size limit are removed from the list and the disk. All additions and removals go
 * through Items, the one collection the view binds to.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.ViewModels
{
    /// <summary>
    /// Its constructor starts the background load, so Items begins empty and fills as the files are
    /// read.
    /// </summary>
    public class MarkupsViewModel : ViewModelBase
    {
        #region Fields and Constructor

        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageService _messageService;
        private readonly GlobalCommandsProxy _commandProxy;

        private ObservableCollection<MarkupViewModel> _items;
        private DelegateCommand<object> _deleteCommand;
        private DelegateCommand<object> _editCommand;
        private DelegateCommand<object> _exitCommand;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MarkupsViewModel" /> class.
        /// </summary>
        public MarkupsViewModel(IEventAggregator eventAggregator, IMessageService messageService, GlobalCommandsProxy globalCommandProxy)
        {
            _messageService = messageService;
            _eventAggregator = eventAggregator;
            _commandProxy = globalCommandProxy;

            InitializeRepository();

            // The handler runs on the UI thread because it changes Items. The true argument makes
            // the event hold a strong reference to this subscriber.
            _eventAggregator.GetEvent<FileSavedToRepositoryEvent>().Subscribe(OnFileSavedToRepository, ThreadOption.UIThread, true);
            // Links the cache cleanup in ExitCommand_Execute to the global exit command.
            _commandProxy.ExitCommand.RegisterCommand(ExitCommand);
        }

        #endregion

        #region Repository Initialization

        /// <summary>
        ///     Initializes the repository.
        /// </summary>
        private void InitializeRepository()
        {
            LoadMarkups();
        }

        /// <summary>
        ///     Loads the markups.
        /// </summary>
        private void LoadMarkups()
        {
            // The folder is read on a worker thread. LoadMarkupsCompleted then runs once, with
            // either an exception or the per-file messages that were gathered.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += LoadMarkups;
            worker.RunWorkerCompleted += LoadMarkupsCompleted;
            worker.RunWorkerAsync();
        }
        
        /// <summary>
        ///     Loads the images completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private void LoadMarkupsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is set when DoWork threw outside its per-file try, for example when the folder
            // cannot be listed. In that case e.Result rethrows the error, so it must not be read.
            if (e.Error != null)
            {
                _messageService.ShowError(e.Error.Message);
                return;
            }

            // The result grows by one block for each markup that failed, so any non-empty text is
            // shown as a warning.
            if ((string)e.Result != string.Empty)
            {
                _messageService.ShowWarning((string)e.Result);
            }
        }

        /// <summary>
        ///     Loads the markups.
        /// </summary>
        private void LoadMarkups(object sender, DoWorkEventArgs args)
        {
            // Set first so the completed handler always gets a string, even when there are no
            // markups.
            args.Result = string.Empty;
            
            DirectoryInfo dirinfo = new DirectoryInfo(Infrastructure.Properties.Settings.Default.MarkupRepositoryPath);
            FileInfo[] markups = dirinfo.GetFiles("*" + GlobalConstants.Instance.SnapnSendFileExtension);
            FileInfo[] previewImages = dirinfo.GetFiles("*" + Utils.GetFileExtensionForImageFormat(GlobalConstants.Instance.DefaultImageFormat));
            
            // Sorted newest first, so the view lists the most recent save at the top.
            IEnumerable<FileInfo> sortedMarkups = markups.OrderByDescending(fileInfo => fileInfo.LastWriteTime);
            IEnumerable<FileInfo> sortedPreviewImages = previewImages.OrderByDescending(fileInfo => fileInfo.LastWriteTime);

            foreach (FileInfo markup in sortedMarkups)
            {
                // Dispatcher.Invoke waits while the UI thread adds each item, because a bound
                // ObservableCollection must be changed on that thread. With the 100 ms pause,
                // loading 20 markups takes at least two seconds.
                try
                {
                    string markupFilePath = markup.FullName;
                    // Pairing uses only the base name: "report" with the markup extension matches
                    // "report" with the image extension. If no image matches, the preview path is
                    // an empty string.
                    FileInfo previewImage = sortedPreviewImages.FirstOrDefault(fi => Path.GetFileNameWithoutExtension(fi.FullName).Equals(Path.GetFileNameWithoutExtension(markupFilePath)));
                    string previewImageFilePath = previewImage?.FullName ?? string.Empty;

                    // Add item to thumbnails view.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => Items.Add(new MarkupViewModel(markupFilePath, previewImageFilePath))));

                    // Pause the thread:
                    Thread.Sleep(100);
                }
                catch (Exception exc)
                {
                    // Records the full path and the message, each followed by a newline, then
                    // moves on to the next markup.
                    args.Result += $"{markup.FullName}{Environment.NewLine}{exc.Message}{Environment.NewLine}";
                }
            }
        }

        #endregion

        /// <summary>
        ///     Gets the items.
        /// </summary>
        /// <value>
        ///     The items.
        /// </value>
        public ObservableCollection<MarkupViewModel> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<MarkupViewModel>();
                }

                return _items;
            }
        }

        #region Delete

        /// <summary>
        ///     Gets the delete command.
        /// </summary>
        public ICommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = new DelegateCommand<object>(Delete_Execute)); }
        }

        /// <summary>
        ///     Deletes the selected markups.
        /// </summary>
        protected void Delete_Execute(object parameter)
        {
            // The selection is copied to a list first, because Items changes inside the loop and a
            // live query over it would fail.
            List<MarkupViewModel> markups = Items.Where(item => item.IsSelected).ToList();

            // Each markup has its own try, so one failure does not stop the rest. The messages are
            // joined one per line.
            string errors = string.Empty;
            foreach (MarkupViewModel markup in markups)
            {
                try
                {
                    // The markup file is deleted before the item leaves the list, so if that
                    // delete throws, the item stays listed. A failed preview delete happens after
                    // removal and is only reported.
                    FileInfo fileInfo = new FileInfo(markup.FilePath);
                    fileInfo.Delete();
                    markup.Dispose();
                    Items.Remove(markup);

                    if (!string.IsNullOrEmpty(markup.PreviewImagePath))
                    {
                        FileInfo previewImageInfo = new FileInfo(markup.PreviewImagePath);
                        previewImageInfo.Delete();
                    }
                }
                catch (Exception exc)
                {
                    errors += exc.Message + Environment.NewLine;
                }
            }

            if (errors != string.Empty)
            {
                _messageService.ShowError(errors);
            }
        }

        #endregion

        #region Edit

        /// <summary>
        ///     Gets the edit command.
        /// </summary>
        public ICommand EditCommand
        {
            get { return _editCommand ?? (_editCommand = new DelegateCommand<object>(EditCommand_Execute)); }
        }

        /// <summary>
        ///     Edits the command_ execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected void EditCommand_Execute(object parameter)
        {
            // Publishes one RequestFileOpenEvent per selected path, in list order. The command
            // parameter is ignored.
            List<string> filePaths = Items.Where(item => item.IsSelected).Select(item => item.FilePath).ToList();

            foreach (string filePath in filePaths)
            {
                // publish event.
                _eventAggregator.GetEvent<RequestFileOpenEvent>().Publish(filePath);
            }
        }

        #endregion

        #region Exit

        public DelegateCommand<object> ExitCommand
        {
            get { return _exitCommand ?? (_exitCommand = new DelegateCommand<object>(ExitCommand_Execute)); }
        }

        /// <summary>
        ///     Exits the command_ execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExitCommand_Execute(object parameter)
        {
            bool success = true;
            string errors = string.Empty;

            // None keeps everything. Any value not handled here throws NotSupportedException.
            switch (Infrastructure.Properties.Settings.Default.MarkupCacheLimitType)
            {
                case Infrastructure.GlobalEnums.DiskCacheLimitType.Time:
                    success = DeleteCacheByTime(out errors);
                    break;

                case Infrastructure.GlobalEnums.DiskCacheLimitType.Size:
                    success = DeleteCacheBySize(out errors);
                    break;

                case Infrastructure.GlobalEnums.DiskCacheLimitType.None:
                    break;

                default:
                    throw new NotSupportedException();
            }

            // success stays true for None, so an error appears only when at least one cleanup
            // delete failed.
            if (!success)
            {
                _messageService.ShowError(errors);
            }
        }
        
        /// <summary>
        ///     Deletes the cache by time.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns></returns>
        private bool DeleteCacheByTime(out string errors)
        {
            bool success = true;
            errors = string.Empty;

            // Newest first, so the items to delete form the tail of the list. Each comparison
            // reads LastWriteTime from disk.
            List<MarkupViewModel> sortedItems = Items.OrderByDescending(item => item.LastWriteTime).ToList();

            DateTime cacheLimit = DateTime.Now.Subtract(Infrastructure.Properties.Settings.Default.MarkupCacheLimitTimeSpan);

            for (int i = 0; i < sortedItems.Count; i++)
            {
                // The first item older than now minus the time span marks the cut, and every later
                // item is older still. Example: with a seven-day limit and ages of 1, 3, 10 and 12
                // days, i is 2 and the last two items are deleted.
                if (DateTime.Compare(sortedItems[i].LastWriteTime, cacheLimit) < 0)
                {
                    success = DeleteItemsFromIndex(sortedItems, i, out errors);
                    break;
                }
            }

            return success;
        }

        /// <summary>
        ///     Deletes the cache by size.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns></returns>
        private bool DeleteCacheBySize(out string errors)
        {
            bool success = true;
            errors = string.Empty;

            List<MarkupViewModel> sortedItems = Items.OrderByDescending(item => item.LastWriteTime).ToList();

            long size = 0;

            // Sizes are summed from the newest. The item that pushes the total past the limit is
            // deleted, along with every older one. Example: with a limit of 100 and sizes 40, 50,
            // 30, 20, the totals run 40, 90, 120, so items 2 and 3 are deleted and 90 is kept.
            for (int i = 0; i < sortedItems.Count; i++)
            {
                size += sortedItems[i].FileSize;

                if (size > Infrastructure.Properties.Settings.Default.MarkupCacheLimitSize)
                {
                    success = DeleteItemsFromIndex(sortedItems, i, out errors);
                    break;
                }
            }

            return success;
        }

        /// <summary>
        ///     Deletes the items from index.
        /// </summary>
        /// <param name="sortedItems">The sorted items.</param>
        /// <param name="index">The index.</param>
        /// <param name="errors">The errors.</param>
        /// <returns></returns>
        private bool DeleteItemsFromIndex(IList<MarkupViewModel> sortedItems, int index, out string errors)
        {
            errors = string.Empty;

            // Iterates the separate sorted copy, so removing entries from Items does not shift
            // these indexes.
            for (int j = index; j < sortedItems.Count; j++)
            {
                try
                {
                    // Both FileInfo objects are built from the paths before the item is removed
                    // and disposed.
                    FileInfo fileInfo = new FileInfo(sortedItems[j].FilePath);
                    FileInfo previewImageInfo = string.IsNullOrEmpty(sortedItems[j].PreviewImagePath) ? null : new FileInfo(sortedItems[j].PreviewImagePath);
                    
                    // The entry leaves the view before its files are deleted. If a delete fails,
                    // the file stays on disk without an entry, the message is collected, and the
                    // remaining items are still processed.
                    Items.Remove(sortedItems[j]);
                    sortedItems[j].Dispose();
                    fileInfo.Delete();
                    previewImageInfo?.Delete();
                }
                catch (Exception exc)
                {
                    errors += exc.Message;
                    errors += Environment.NewLine;
                }
            }

            return string.IsNullOrEmpty(errors);
        }

        #endregion


        /// <summary>
        /// Called when [file saved to repository].
        /// </summary>
        /// <param name="filePath">The file path.</param>
        private void OnFileSavedToRepository(string filePath)
        {
            try
            {
                MarkupViewModel item = Items.FirstOrDefault(item2 => item2.FilePath.Equals(filePath));

                if (item != null)
                {
                    // Assigning each value to itself raises PropertyChanged, so the bindings
                    // re-read the saved file and its preview.
                    item.FilePath = item.FilePath; // update UI.
                    item.PreviewImagePath = item.PreviewImagePath; // update UI.
                }
                else
                {
                    FileInfo markupFileInf = new FileInfo(filePath);
                    // The preview path is built, not searched for: same folder and base name with
                    // the default image extension. Its existence is not checked.
                    string previewImageFilePath = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(filePath) + Utils.GetFileExtensionForImageFormat(GlobalConstants.Instance.DefaultImageFormat);

                    if (markupFileInf.Exists)
                    {
                        // Appended at the end, not placed by date among the newest-first items.
                        Items.Add(new MarkupViewModel(filePath, previewImageFilePath));
                    }
                }
            }
            catch (Exception exc)
            {
                _messageService.ShowError(exc.Message);
            }
        }
    }

    /// <summary>
    /// Holds one markup file and its preview image. The delete and edit commands read IsSelected.
    /// </summary>
    public class MarkupViewModel : ViewModelBase
    {
        private string _filePath;
        private string _previewImagePath;
        private bool _isSelected;

        public MarkupViewModel(string filePath, string previewImageFilePath)
        {
            _filePath = filePath;
            _previewImagePath = previewImageFilePath;
        }

        /// <summary>
        /// Read from disk on every get, with no caching. The size cleanup sums this value across
        /// the items.
        /// </summary>
        public long FileSize
        {
            get
            {
                FileInfo fileInfo = new FileInfo(FilePath);
                return fileInfo.Length;
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                FileInfo fileInfo = new FileInfo(FilePath);
                return fileInfo.LastWriteTime;
            }
        }

        /// <summary>
        /// get/set - the markup file path
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; OnPropertyChanged("FilePath"); }
        }

        public string PreviewImagePath
        {
            get { return _previewImagePath; }
            set
            {
                _previewImagePath = value;
                OnPropertyChanged("PreviewImagePath");
                // PreviewImageUri is derived from the path, so its change is raised too.
                OnPropertyChanged("PreviewImageUri");
            }
        }

        public Uri PreviewImageUri
        {
            // Builds a new Uri from the stored path on each read, so the path must be absolute. An
            // empty preview path throws UriFormatException.
            get { return new Uri(_previewImagePath); }
        }

        /// <summary>
        /// get/set - whether the markup is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }
    }
}
