/*
 * Supplies the markup editor's view model with the choice lists its controls bind to, the commands
 * that capture, save, export, email and delete, and the state those commands share. Each command
 * object is created on first read of its property and cached. Most output commands set
 * SelectedDrawingMode to Saving while MarkupImageSource is written, set it back to Selection
 * afterwards, and show any exception through _messageService instead of rethrowing. Many of them
 * then run SaveToMarkupsRepositoryCommand, which writes a GUID-named copy of the markup and its
 * image. That copy is skipped when UndoRedoManager.UndoCount still equals
 * _lastAutoRepositorySaveUndoCount, while user saves record the count in _lastSavedUndoCount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;
using Pellenex.SnapnSend.Infrastructure.Properties;
using System.Collections.ObjectModel;
using System.Timers;
using Point = Pellenex.SnapnSend.Infrastructure.Models.Point;

namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
    public partial class MarkupItemEditViewModel : ViewModelBase, IDisposable
    {
        #region LineEndingList

        /// <summary>
        /// Null until first read; the getter then builds the list and caches it.
        /// </summary>
        List<LineEnding> _lineEndingList;
        public List<LineEnding> LineEndingList
        {
            get
            {
                // Built once and cached, so every reader gets the same instance, in the order
                // listed here.
                return _lineEndingList ?? (_lineEndingList = new List<LineEnding> { LineEnding.LINE_ENDING_NONE, LineEnding.LINE_ENDING_FILLEDARROW, LineEnding.LINE_ENDING_FILLEDCIRCLE, LineEnding.LINE_ENDING_FILLEDSQUARE, LineEnding.LINE_ENDING_FILLEDDIAMOND });
            }
        }

        #endregion

        #region FontFamilyList

        public ICollection<FontFamily> FontFamilyList
        {
            // Not cached: each read returns the current system font collection from WPF.
            get { return Fonts.SystemFontFamilies; }
        }

        #endregion

        #region StatusList

        List<Status> _statusList;
        public List<Status> StatusList
        {
            get
            {
                // Built once on first read; the order of the entries is the order bindings see.
                return _statusList ?? (_statusList = new List<Status> { Status.Approved, Status.AcceptNoted, Status.AcceptAmend, Status.Rejected, Status.NoStatus });
            }
        }
        #endregion

        #region ProjectList

        public List<string> ProjectList
        {
            get
            {
                // Rebuilt from settings on every read, so callers get a fresh copy and editing it
                // does not change the stored setting. Cast<string> throws if the settings
                // collection is null or holds a non-string entry.
                return Settings.Default.ProjectList.Cast<string>().ToList();
            }
        }

        #endregion

        #region ExportTypeList

        ObservableCollection<ExportType> _exportTypeList;
        public ObservableCollection<ExportType> ExportTypeList
        {
            get
            {
                // Offers only PDF and Image, the two cases that
                // ExportToSelectedExportTypeCommand_Execute handles.
                return _exportTypeList ?? (_exportTypeList = new ObservableCollection<ExportType> { ExportType.PDF, ExportType.Image });
            }
        }
        #endregion

        #region EmailTypeList

        ObservableCollection<EmailType> _emailTypeList;
        public ObservableCollection<EmailType> EmailTypeList
        {
            get
            {
                // Offers PDF and Image, although the email dispatcher also has cases for
                // ImageEmbeded, SSF and SSFLink.
                return _emailTypeList ?? (_emailTypeList = new ObservableCollection<EmailType> { EmailType.PDF, EmailType.Image });
            }
        }

        #endregion

        #region ImageExportFormatList

        public ICollection<ImageFormat> ImageExportFormatList
        {
            // Comes from the shared GlobalConstants instance rather than from a list owned by this
            // view model.
            get { return GlobalConstants.Instance.SupportedImageExportFormats; }
        }

        #endregion

        #region WindowHandleList

        ObservableCollection<IntPtr> _windowHandleList;
        public ObservableCollection<IntPtr> WindowHandleList
        {
            get
            {
                // Starts empty on first read; this part only creates it and never adds handles.
                return _windowHandleList ?? (_windowHandleList = new ObservableCollection<IntPtr>());
            }
        }
        #endregion

        #region NextNumberedCircleIndex

        /// <summary>
        /// Null means the index has not been computed yet.
        /// </summary>
        int? _nextNumberedCircleIndex;

        public int NextNumberedCircleIndex
        {
            get
            {

                // First read computes the index with GetNextNumberedCircleIndex and caches it. For
                // example, if that returns 4, later reads return 4 without recomputing until the
                // setter stores another value. This lazy fill does not raise PropertyChanged.
                if (!_nextNumberedCircleIndex.HasValue)
                {
                    _nextNumberedCircleIndex = GetNextNumberedCircleIndex();
                }

                return _nextNumberedCircleIndex.Value;
            }
            set
            {
                // Comparing int? with int: a null field never equals value, so the first
                // assignment always stores and notifies. Setting the same number again raises
                // nothing.
                if (_nextNumberedCircleIndex != value)
                {
                    _nextNumberedCircleIndex = value;
                    OnPropertyChanged("NextNumberedCircleIndex");
                }
            }
        }
        #endregion

        #region NewItemPositions

        private List<Point> _newItemPositions;

        public List<Point> NewItemPositions
        {
            get
            {
                // Created lazily. Because the setter accepts null, a later read after setting null
                // hands back a new empty list.
                if (_newItemPositions == null)
                {
                    _newItemPositions = new List<Point>();
                }

                return _newItemPositions;
            }
            set
            {
                // Replaces the whole list and notifies; adding to the existing list through the
                // getter raises no notification.
                _newItemPositions = value;
                OnPropertyChanged("NewItemPositions");
            }
        }

        #endregion

        #region NewItemCurrentPosition

        private Point _newItemCurrentPosition;
        public Point NewItemCurrentPosition
        {
            get
            {
                // The cast to object makes this a reference null check, so no == operator defined
                // on Point takes part. A missing position falls back to the origin (0, 0).
                if ((object)_newItemCurrentPosition == null)
                {
                    _newItemCurrentPosition = new Point(0, 0);
                }

                return _newItemCurrentPosition;
            }
            set
            {
                _newItemCurrentPosition = value;
                this.OnPropertyChanged("NewItemCurrentPosition");
            }
        }
        #endregion

        #region ScreenCaptureCommand

        ICommand _screenCaptureCommand;
        public ICommand ScreenCaptureCommand
        {
            get
            {
                if (_screenCaptureCommand == null)
                {
                    // Built without a can-execute delegate.
                    _screenCaptureCommand = new DelegateCommand<object>(ScreenCapture_Execute);
                }

                return _screenCaptureCommand;
            }
        }

        private void ScreenCapture_Execute(object parameter)
        {
            // The hide request is published before the capture start request, within the same
            // call.
            _eventAggregator.GetEvent<RequestShellHideEvent>().Publish(null);
            _eventAggregator.GetEvent<RequestScreenCaptureStartEvent>().Publish(null);
        }
        #endregion

        #region DelayScreenCaptureCommand
        ICommand _delayScreenCaptureCommand;
        public ICommand DelayScreenCaptureCommand
        {
            get
            {
                if (_delayScreenCaptureCommand == null)
                {
                    _delayScreenCaptureCommand = new DelegateCommand<object>(DelayScreenCapture_Execute);
                }

                return _delayScreenCaptureCommand;
            }
        }

        private void DelayScreenCapture_Execute(object paramter)
        {
            _eventAggregator.GetEvent<RequestShellHideEvent>().Publish(null);
            // Convert.ToInt32 turns a numeric parameter into seconds, e.g. "3" gives 3. A null
            // parameter becomes 0, and a non-numeric string throws FormatException, which nothing
            // here catches.
            StartTimer(Convert.ToInt32(paramter));
        }

        /// <summary>
        /// Converts seconds to milliseconds for the timer: 3 seconds gives an Interval of 3000.
        /// </summary>
        private void StartTimer(int seconds)
        {
            // A new timer is created on every call, and the field refers only to the most recent
            // one.
            delayTimer = new System.Timers.Timer();
            delayTimer.Elapsed += delayTimer_Elapsed;
            delayTimer.Interval = TimeSpan.FromSeconds(seconds).TotalMilliseconds;
            // With AutoReset false, Elapsed fires once and the timer does not restart.
            delayTimer.AutoReset = false;
            delayTimer.Start();
        }

        /// <summary>
        /// A System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
        /// thread, so this publish runs off the UI thread.
        /// </summary>
        void delayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _eventAggregator.GetEvent<RequestScreenCaptureStartEvent>().Publish(null);
            // The timer is released only after the capture request has been published.
            StopTimer();
        }

        private void StopTimer()
        {
            delayTimer.Close();
            delayTimer.Dispose();
        }
        #endregion

        #region SaveCommand

        /// <summary>
        /// Created on first read together with SaveCommand_CanExecute, whose result bound controls
        /// use to enable the command.
        /// </summary>
        DelegateCommand<object> _saveCommand;
        public DelegateCommand<object> SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new DelegateCommand<object>(SaveCommand_Execute, SaveCommand_CanExecute);
                }

                return _saveCommand;

            }
        }

        private void SaveCommand_Execute(object parameter)
        {
            try
            {
                // A null DirectoryName means the markup has no location on disk yet, so the save
                // goes through the Save As dialog instead.
                if (Markup.DirectoryName == null)
                {
                    SaveAsCommand.Execute(null);
                }
                else
                {
                    Markup.Save(Markup);
                    // Records the undo count at this save point; the count is stored only when
                    // Markup.Save does not throw.
                    _lastSavedUndoCount = UndoRedoManager.UndoCount;
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
        }

        private bool SaveCommand_CanExecute(object parameter)
        {
            return false;
        }
        #endregion

        #region SaveToMarkupsRepository
        DelegateCommand<object> _saveToMarkupsRepositoryCommand;
        public DelegateCommand<object> SaveToMarkupsRepositoryCommand
        {
            get
            {
                if (_saveToMarkupsRepositoryCommand == null)
                {
                    _saveToMarkupsRepositoryCommand = new DelegateCommand<object>(SaveToMarkupsRepository_Execute, SaveToMarkupsRepository_CanExecute);
                }

                return _saveToMarkupsRepositoryCommand;

            }
        }

        /// <summary>
        /// Writes a copy of the markup and its rendered image into the repository folder. Copy,
        /// clipboard, export and email commands call it after their own output is done.
        /// </summary>
        private void SaveToMarkupsRepository_Execute(object parameter)
        {
            // Skips all work when no undo step has been counted since the last repository copy.
            // For example, a copy made at count 7 followed by no edits writes nothing, while one
            // more edit (count 8) writes again.
            if (_lastAutoRepositorySaveUndoCount != UndoRedoManager.UndoCount)
            {
                // Saving mode stays on while the image is rendered to disk; it is reset to
                // Selection after the try/catch.
                SelectedDrawingMode = DrawingMode.Saving;

                try
                {
                    // A fresh GUID per copy gives each markup/image pair a unique name, so earlier
                    // copies are never overwritten.
                    string markupFileName = Guid.NewGuid().ToString();
                    // Plain concatenation: MarkupRepositoryPath must end with a directory
                    // separator, or the GUID is joined onto the folder name.
                    string fullMarkupFileName = Settings.Default.MarkupRepositoryPath + markupFileName + GlobalConstants.Instance.SnapnSendFileExtension;
                    // The image uses the same GUID as the markup file, with the extension of the
                    // default image format, so the two files pair up by name.
                    string fullMarkupImageFileName = Settings.Default.MarkupRepositoryPath + markupFileName + Utils.GetFileExtensionForImageFormat(GlobalConstants.Instance.DefaultImageFormat);

                    Markup.SaveAs(fullMarkupFileName, Markup);
                    Utils.SaveBitmapSourceToFile(MarkupImageSource, fullMarkupImageFileName, FileMode.Create);

                    // Updated only after both files are written. If either write throws, the
                    // counter stays unchanged and the next call tries again.
                    _lastAutoRepositorySaveUndoCount = UndoRedoManager.UndoCount;

                    // Subscribers receive the markup file path, not the image path.
                    _eventAggregator.GetEvent<FileSavedToRepositoryEvent>().Publish(fullMarkupFileName);
                }
                catch (Exception ex)
                {
                    _messageService.ShowError(ex.Message);
                }

                SelectedDrawingMode = DrawingMode.Selection;
            }
        }

        private bool SaveToMarkupsRepository_CanExecute(object parameter)
        {
            // Always true, so every CanExecute check before this command passes; the undo-count
            // test inside Execute is what skips unchanged markups.
            return true;
        }

        #endregion

        #region SaveAsCommand

        DelegateCommand<object> _saveAsCommand;
        public DelegateCommand<object> SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    // Has no can-execute delegate; SaveCommand_Execute also calls it directly when
                    // the markup has no directory yet.
                    _saveAsCommand = new DelegateCommand<object>(SaveAs_Execute);
                }

                return _saveAsCommand;
            }
        }

        private void SaveAs_Execute(object parameter)
        {
            try
            {
                var supportedSSFFileTypes = new FileType(GlobalConstants.Instance.SnapnSendFileDescription, GlobalConstants.Instance.SnapnSendFileExtension);
                // Suggests the current file name without its folder; Path.GetFileName returns null
                // when FilePath is null.
                var newFileName = Path.GetFileName(Markup.FilePath);

                var fileDailogResult = _fileDialogService.ShowSaveFileDialog(supportedSSFFileTypes, newFileName);

                // Nothing is written or published unless the dialog result is valid.
                if (fileDailogResult.IsValid)
                {
                    Markup.SaveAs(fileDailogResult.FileName, Markup);
                    // The new location becomes the saved point for later undo-count comparisons.
                    _lastSavedUndoCount = UndoRedoManager.UndoCount;

                    // Publishes the markup object itself, so subscribers can read its new path.
                    _eventAggregator.GetEvent<FileSavedAsEvent>().Publish(Markup);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
        }
        #endregion

        #region CopyImageToClipboardCommand

        DelegateCommand<object> _copyImageToClipboardCommand;
        public DelegateCommand<object> CopyImageToClipboardCommand
        {
            get
            {
                if (_copyImageToClipboardCommand == null)
                {
                    _copyImageToClipboardCommand = new DelegateCommand<object>(CopyImageToClipboardCommand_Execute);
                }

                return _copyImageToClipboardCommand;
            }
        }

        private void CopyImageToClipboardCommand_Execute(object parameter)
        {
                // Saving mode is set before SetImage reads MarkupImageSource and is restored after
                // the catch, even when copying fails.
                SelectedDrawingMode = DrawingMode.Saving;

                try
                {
                    System.Windows.Clipboard.SetImage(MarkupImageSource);

                    // After a successful clipboard copy, a repository copy is also written; an
                    // exception from SetImage skips it.
                    if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                    {
                        SaveToMarkupsRepositoryCommand.Execute(null);
                    }
                }
                catch (Exception ex)
                {
                    _messageService.ShowError(ex.Message);
                }

                SelectedDrawingMode = DrawingMode.Selection;
        }
        #endregion

        #region ExportToSelectedExportTypeCommand

        DelegateCommand<object> _exportToSelectedExportTypeCommand;
        public DelegateCommand<object> ExportToSelectedExportTypeCommand
        {
            get
            {
                if (_exportToSelectedExportTypeCommand == null)
                {
                    _exportToSelectedExportTypeCommand = new DelegateCommand<object>(ExportToSelectedExportTypeCommand_Execute);
                }

                return _exportToSelectedExportTypeCommand;
            }
        }

        /// <summary>
        /// Chooses the concrete export command from SelectedExportType. A command whose CanExecute
        /// is false is silently skipped, and an unlisted type throws NotSupportedException, which
        /// the catch shows as an error message.
        /// </summary>
        private void ExportToSelectedExportTypeCommand_Execute(object parameter)
        {

            try
            {
                switch (SelectedExportType)
                {
                    case ExportType.Image:
                        if (ExportToImageCommand.CanExecute(null))
                        {
                            ExportToImageCommand.Execute(null);
                        }
                        break;
                    case ExportType.PDF:
                        if (ExportToPDFCommand.CanExecute(null))
                        {
                            ExportToPDFCommand.Execute(null);
                        }
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
        }
        #endregion

        #region ExportToImageCommand

        DelegateCommand<object> _exportToImageCommand;
        public DelegateCommand<object> ExportToImageCommand
        {
            get
            {
                if (_exportToImageCommand == null)
                {
                    _exportToImageCommand = new DelegateCommand<object>(ExportToImageCommand_Execute);
                }

                return _exportToImageCommand;
            }
        }

        private void ExportToImageCommand_Execute(object parameter)
        {
            SelectedDrawingMode = DrawingMode.Saving;

            try
            {
                // The dialog offers the supported image types with SelectedExportImageFileType
                // preselected and DefaultExportFileName as the suggested name.
                var fileDialogResult = _fileDialogService.ShowSaveFileDialog(SupportedExportImageFileTypes, SelectedExportImageFileType, DefaultExportFileName);
                
                if (fileDialogResult.IsValid)
                {
                    // Forces the extension to match the chosen file type. For example, a typed
                    // name "shot.txt" with a ".png" type becomes "shot.png", so the extension fits
                    // the format written.
                    string fullPath = System.IO.Path.ChangeExtension(fileDialogResult.FileName, fileDialogResult.SelectedFileType.FileExtension);                    
                    Utils.SaveBitmapSourceToFile(MarkupImageSource, fullPath, FileMode.Create);
                    
                    // The exported path is published before the repository copy is made.
                    _eventAggregator.GetEvent<FileExportedToImageFileEvent>().Publish(fullPath);

                    if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                    {
                        SaveToMarkupsRepositoryCommand.Execute(null);
                    }

                    // Remembers the format of the type just used; this runs only after a
                    // successful export.
                    SelectedExportImageFormat = Utils.GetImageFormatForFileExtension(fileDialogResult.SelectedFileType.FileExtension);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }

            SelectedDrawingMode = DrawingMode.Selection;
        }
        #endregion

        #region ExportToPDFCommand

        DelegateCommand<object> _exportToPDFCommand;
        public DelegateCommand<object> ExportToPDFCommand
        {
            get
            {
                if (_exportToPDFCommand == null)
                {
                    _exportToPDFCommand = new DelegateCommand<object>(ExportToPDFCommand_Execute);
                }

                return _exportToPDFCommand;
            }
        }

        private void ExportToPDFCommand_Execute(object parameter)
        {
            try
            {
                SelectedDrawingMode = DrawingMode.Saving;
                // Saving mode is set inside the try, and the finally block restores Selection on
                // every path, including a cancelled dialog or a failed write.
                var fileDialogResult = _fileDialogService.ShowSaveFileDialog(new FileType(Infrastructure.Properties.Resources.PDFFileDescription, ".pdf"), DefaultExportFileName);

                if (fileDialogResult.IsValid)
                {       
                    // SSFConverter writes the PDF from the markup together with its rendered
                    // image, creating or overwriting the chosen file.
                    new SSFConverter(Markup).ToPseudoPDF(fileDialogResult.FileName, FileMode.Create, MarkupImageSource);

                    // The repository copy is made only when a PDF was actually written.
                    if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                    {
                        SaveToMarkupsRepositoryCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            finally
            {
                SelectedDrawingMode = DrawingMode.Selection;
            }
        }
        #endregion

        #region EmailAsSelectedEmailTypeCommand

        DelegateCommand<object> _emailAsSelectedEmailTypeCommand;
        public DelegateCommand<object> EmailAsSelectedEmailTypeCommand
        {
            get
            {
                if (_emailAsSelectedEmailTypeCommand == null)
                {
                    _emailAsSelectedEmailTypeCommand = new DelegateCommand<object>(EmailAsSelectedEmailTypeCommand_Execute);
                }

                return _emailAsSelectedEmailTypeCommand;
            }
        }

        private void EmailAsSelectedEmailTypeCommand_Execute(object parameter)
        {
            // IsEmailing stays true for the whole dispatch. It is cleared after the catch, so it
            // also resets when a send throws.
            IsEmailing = true;
            try
            {
                // Routes to the command for SelectedEmailType. Only EmailImageEmbededCommand has a
                // can-execute delegate, so that case is the only one silently skipped when
                // unsupported.
                switch (SelectedEmailType)
                {
                    case EmailType.Image:
                        if (EmailImageCommand.CanExecute(null))
                        {
                            EmailImageCommand.Execute(null);
                        }
                        break;
                    case EmailType.ImageEmbeded:
                        if (EmailImageEmbededCommand.CanExecute(null))
                        {
                            EmailImageEmbededCommand.Execute(null);
                        }
                        break;
                    case EmailType.PDF:
                        if (EmailPDFCommand.CanExecute(null))
                        {
                            EmailPDFCommand.Execute(null);
                        }
                        break;
                    case EmailType.SSF:
                        if (EmailSSFCommand.CanExecute(null))
                        {
                            EmailSSFCommand.Execute(null);
                        }
                        break;
                    case EmailType.SSFLink:
                        if (EmailSSFLinkCommand.CanExecute(null))
                        {
                            EmailSSFLinkCommand.Execute(null);
                        }
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            IsEmailing = false;
        }
        #endregion


        #region EmailSSFCommand

        DelegateCommand<object> _emailSSFCommand;
        public DelegateCommand<object> EmailSSFCommand
        {
            get
            {
                if (_emailSSFCommand == null)
                {
                    _emailSSFCommand = new DelegateCommand<object>(EmailSSFCommand_Execute);
                }

                return _emailSSFCommand;
            }
        }

        private void EmailSSFCommand_Execute(object parameter)
        {
            try
            {
                // Saves first, which opens Save As for a markup with no directory. The mail dialog
                // opens only when IsDirty is false afterwards, so the attachment is the file just
                // saved.
                SaveCommand.Execute(null);
                if (!IsDirty)
                {
                    // The file on disk is attached and its name is the first argument to the mail
                    // dialog; the body is empty and the remaining lists are empty.
                    List<string> attachmentList = new List<string> { Markup.FilePath };
                    _mailMessageService.ShowMailMessageDialog(Markup.FileName, string.Empty, attachmentList, new List<string>(), new List<string>(), new List<string>());
                }

                // The repository copy runs whether or not the mail dialog was shown.
                if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                {
                    SaveToMarkupsRepositoryCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
        }
        #endregion

        #region EmailSSFLinkCommand

        DelegateCommand<object> _emailSSFLinkCommand;
        public DelegateCommand<object> EmailSSFLinkCommand
        {
            get
            {
                if (_emailSSFLinkCommand == null)
                {
                    _emailSSFLinkCommand = new DelegateCommand<object>(EmailSSFLinkCommand_Execute);
                }

                return _emailSSFLinkCommand;
            }
        }

        private void EmailSSFLinkCommand_Execute(object parameter)
        {
            try
            {
                // Same save-then-check order as EmailSSFCommand, but the saved file's location
                // goes in the body instead of as an attachment.
                SaveCommand.Execute(null);
                if (!IsDirty)
                {
                    // An absolute local path becomes a file: URI whose AbsoluteUri text is placed
                    // in the body. A relative path makes AbsoluteUri throw
                    // InvalidOperationException, which the catch below shows as an error.
                    Uri uri = new Uri(Markup.FilePath, UriKind.RelativeOrAbsolute);
                    _mailMessageService.ShowMailMessageDialog(Markup.FileName, uri.AbsoluteUri, new List<string>(), new List<string>(), new List<string>(), new List<string>());
                }

                if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                {
                    SaveToMarkupsRepositoryCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
        }
        #endregion

        #region EmailImageCommand

        DelegateCommand<object> _emailImageCommand;
        public DelegateCommand<object> EmailImageCommand
        {
            get
            {
                if (_emailImageCommand == null)
                {
                    _emailImageCommand = new DelegateCommand<object>(EmailImageCommand_Execute);
                }

                return _emailImageCommand;
            }
        }

        private void EmailImageCommand_Execute(object parameter)
        {
            SelectedDrawingMode = DrawingMode.Saving;

            try
            {
                string tempPath;
                // GetTempPath ends with a separator, so plain concatenation gives a file in the
                // temp folder named DefaultExportFileName plus the extension of
                // SelectedEmailImageFormat. FileMode.Create overwrites the previous temp file of
                // that name.
                tempPath = Path.GetTempPath() + DefaultExportFileName + Utils.GetFileExtensionForImageFormat(SelectedEmailImageFormat);
                Utils.SaveBitmapSourceToFile(MarkupImageSource, tempPath, FileMode.Create);
                List<string> attachmentList = new List<string> { tempPath };
                // The export name serves as the first argument to the dialog; the body is empty
                // and only the temp image is attached.
                _mailMessageService.ShowMailMessageDialog(DefaultExportFileName, string.Empty, attachmentList, new List<string>(), new List<string>(), new List<string>());

                if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                {
                    SaveToMarkupsRepositoryCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }

            // Restored after the catch, so failures also return the editor to Selection mode.
            SelectedDrawingMode = DrawingMode.Selection;
        }
        #endregion

        #region EmailImageEmbededCommand

        DelegateCommand<object> _emailImageEmbededCommand;
        public DelegateCommand<object> EmailImageEmbededCommand
        {
            get
            {
                if (_emailImageEmbededCommand == null)
                {
                    _emailImageEmbededCommand = new DelegateCommand<object>(EmailImageEmbededCommand_Execute, EmailImageEmbededCommand_CanExecute);
                }

                return _emailImageEmbededCommand;
            }
        }

        private void EmailImageEmbededCommand_Execute(object parameter)
        {
            SelectedDrawingMode = DrawingMode.Saving;

            try
            {
                string tempPath;
                // Builds the same temp file as EmailImageCommand_Execute, with the same name and
                // format, and overwrites it in the same way.
                tempPath = Path.GetTempPath() + DefaultExportFileName + Utils.GetFileExtensionForImageFormat(SelectedEmailImageFormat);
                Utils.SaveBitmapSourceToFile(MarkupImageSource, tempPath, FileMode.Create);
                // This list goes to the HTML mail dialog of the mail service cast to the interface
                // that EmailImageEmbededCommand_CanExecute tests for, with true as the last
                // argument. The dispatcher runs this only after that check passes.
                List<string> attachmentList = new List<string> { tempPath };

                (_mailMessageService as IOutlookMailMessageService).ShowHTMLMailMessageDialog(DefaultExportFileName, string.Empty, attachmentList, new List<string>(), new List<string>(), new List<string>(), true);

                if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                {
                    SaveToMarkupsRepositoryCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            } 
            
            SelectedDrawingMode = DrawingMode.Selection;
        }

        /// <summary>
        /// Available only when the injected mail service implements the HTML-capable interface used
        /// by the execute method.
        /// </summary>
        private bool EmailImageEmbededCommand_CanExecute(object parameter)
        {
            return _mailMessageService is IOutlookMailMessageService;
        }
        #endregion

        #region EmailPDFCommand

        DelegateCommand<object> _emailPDFCommand;
        public DelegateCommand<object> EmailPDFCommand
        {
            get
            {
                if (_emailPDFCommand == null)
                {
                    _emailPDFCommand = new DelegateCommand<object>(EmailPDFCommand_Execute);
                }

                return _emailPDFCommand;
            }
        }

        private void EmailPDFCommand_Execute(object parameter)
        {
            try
            {
                SelectedDrawingMode = DrawingMode.Saving;
                string tempPath;
                // The temp PDF is named after DefaultExportFileName with the PDF extension from
                // GlobalConstants, and each send overwrites it.
                tempPath = Path.GetTempPath() + DefaultExportFileName + GlobalConstants.Instance.PDFFileExtension;
                new SSFConverter(Markup).ToPseudoPDF(tempPath, FileMode.Create, MarkupImageSource);

                // Selection is restored once the PDF is written, before the mail dialog opens; the
                // finally block sets it again on every path.
                SelectedDrawingMode = DrawingMode.Selection;

                List<string> attachmentList = new List<string> { tempPath };
                _mailMessageService.ShowMailMessageDialog(DefaultExportFileName, string.Empty, attachmentList, new List<string>(), new List<string>(), new List<string>());
                // The repository copy follows the mail dialog call and is skipped if writing the
                // PDF threw.
                if (SaveToMarkupsRepositoryCommand.CanExecute(null))
                {
                    SaveToMarkupsRepositoryCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            finally
            {
                SelectedDrawingMode = DrawingMode.Selection;
            }
        }
        #endregion

        #region DeleteSelectedObjectsCommand

        DelegateCommand<object> _deleteSelectedObjectsCommand;
        /// <summary>
        /// Holds the RequerySuggested handler. CommandManager keeps only weak references to these
        /// handlers, so without this field the lambda could be collected and CanExecute would stop
        /// being re-evaluated.
        /// </summary>
        EventHandler _deleteSelectedObjectsRequeryHandler;
        public DelegateCommand<object> DeleteSelectedObjectsCommand
        {
            get
            {
                if (_deleteSelectedObjectsCommand == null)
                {
                    _deleteSelectedObjectsCommand = new DelegateCommand<object>(DeleteSelectedObjects_Execute, DeleteSelectedObjects_CanExecute);
                    _deleteSelectedObjectsRequeryHandler = (s, e) => _deleteSelectedObjectsCommand.RaiseCanExecuteChanged();
                    // WPF raises RequerySuggested on input and focus changes, which makes the
                    // command recheck whether anything is still selected.
                    CommandManager.RequerySuggested += _deleteSelectedObjectsRequeryHandler;
                }

                return _deleteSelectedObjectsCommand;
            }
        }

        private void DeleteSelectedObjects_Execute(object parameter)
        {
            // Grouping makes the whole multi-object deletion a single undo step; BeginUndoGroup
            // and EndUndoGroup must stay paired around the removals.
            UndoRedoManager.BeginUndoGroup();
            List<int> list = new List<int>();
            // Indexes are collected first so that removals do not disturb the scan.
            for (int i = 0; i < Markup.SSFObjects.Count; i++)
            {
                if (Markup.SSFObjects[i].IsSelected)
                {
                    list.Add(i);
                }
            }
            // Deleting from the highest index down keeps the lower indexes valid. For example,
            // with objects 1 and 3 selected, removing 3 first leaves index 1 unchanged, whereas
            // removing 1 first would shift the old index 3 to 2.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                DeleteObjectCommand.Execute(Markup.SSFObjects[list[i]]);
            }
            UndoRedoManager.EndUndoGroup();
        }

        /// <summary>
        /// True when at least one object is selected; an empty SSFObjects collection gives false.
        /// </summary>
        private bool DeleteSelectedObjects_CanExecute(object parameter)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < Markup.SSFObjects.Count; i++)
            {
                if (Markup.SSFObjects[i].IsSelected)
                {
                    list.Add(i);
                }
            }
            return (list.Count > 0);
        }
        #endregion

        #region DeleteObjectCommand

        DelegateCommand<SSFObject> _deleteObjectCommand;
        public DelegateCommand<SSFObject> DeleteObjectCommand
        {
            get
            {
                if (_deleteObjectCommand == null)
                {
                    _deleteObjectCommand = new DelegateCommand<SSFObject>(DeleteObject_Execute);
                }

                return _deleteObjectCommand;
            }
        }

        private void DeleteObject_Execute(SSFObject parameter)
        {
            // Removes the given object from the markup's collection; DeleteSelectedObjects_Execute
            // calls this once per selected object inside its undo group.
            Markup.SSFObjects.Remove(parameter);
        }
        #endregion

        #region SetDefaultToolStyleCommand

        DelegateCommand<object> _setDefaultToolStyleCommand;
        public DelegateCommand<object> SetDefaultToolStyleCommand
        {
            get
            {
                if (_setDefaultToolStyleCommand == null)
                {
                    // Created on first read together with SetDefaultToolStyleCommand_CanExecute,
                    // which decides whether bound controls may run it.
                    _setDefaultToolStyleCommand = new DelegateCommand<object>(SetDefaultToolStyleCommand_Execute, SetDefaultToolStyleCommand_CanExecute);
                }

                return _setDefaultToolStyleCommand;
            }
        }
        #endregion
    }
}
