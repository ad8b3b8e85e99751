/*
 * Holds the commands behind the capture view. Capture saves the bitmap to a newly named file in
 * the configured image repository and publishes that file's path. Cancel publishes only the
 * completed event. Both paths end by publishing ScreenCaptureCompletedEvent with a null payload,
 * even when saving fails.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Pellenex.SnapnSend.Modules.Settings.ViewModel
{
    public class ScreenCaptureViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageService _messageService;

        public ScreenCaptureViewModel(IEventAggregator eventAggregator, IMessageService messageService)
        {
            this._eventAggregator = eventAggregator;
            this._messageService = messageService;
        }

        #region Commands

        public ICommand CancelCommand
        {
            get
            {
                // The command is created on first read, and every later read returns that same
                // instance.
                if (null == _cancelCommand)
                {
                    _cancelCommand = new DelegateCommand<object>(Cancel_Executed);
                }

                return _cancelCommand;
            }
        }
        private DelegateCommand<object> _cancelCommand;

        public ICommand CaptureCommand
        {
            get
            {
                if (null == _captureCommand)
                {
                    // The parameter is typed BitmapSource, and the view passes the capture
                    // control's bitmap.
                    _captureCommand = new DelegateCommand<BitmapSource>(Capture_Executed);
                }
                return _captureCommand;
            }
        }
        private DelegateCommand<BitmapSource> _captureCommand;

        private void Cancel_Executed(object parameter)
        {
            // Cancel skips the saved event, so listeners see completion without a file path.
            _eventAggregator.GetEvent<Infrastructure.GlobalEvents.ScreenCaptureCompletedEvent>().Publish(null);
        }

        /**
         * Saves the captured screen capture to a file and publishes it on the aggregator channel
         */
        private void Capture_Executed(BitmapSource bitmapSource)
        {
            try
            {
                // The full path is the repository folder resolved to an absolute path, joined with
                // a fresh GUID plus the extension for the configured format, so each capture gets
                // a new file name. Despite its name, this variable holds a file path.
                var localDirectory = Path.Combine(new DirectoryInfo(Infrastructure.Properties.Settings.Default.ImageRepositoryPath).FullName, Guid.NewGuid().ToString() + Utils.GetFileExtensionForImageFormat(Infrastructure.Properties.Settings.Default.ScreenshotImageFormat));
                Utils.SaveBitmapSourceToFile(bitmapSource, localDirectory, System.IO.FileMode.CreateNew);

                // This runs only if the save returned without throwing, and its payload is the
                // full file path.
                _eventAggregator.GetEvent<Infrastructure.GlobalEvents.ScreenCaptureSavedToImageFileEvent>().Publish(localDirectory);
            }
            catch (Exception ex)
            {
                // Any failure in building the path or saving is reduced to its message and shown
                // to the user, not rethrown.
                _messageService.ShowError(ex.Message);
            }

            // This sits outside the try, so completion is announced after success and after a
            // reported failure alike.
            _eventAggregator.GetEvent<Infrastructure.GlobalEvents.ScreenCaptureCompletedEvent>().Publish(null);
        }

        #endregion
    }
}
