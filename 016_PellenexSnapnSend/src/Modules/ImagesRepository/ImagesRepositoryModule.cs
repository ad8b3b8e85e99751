using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSendLib.Services;

namespace Pellenex.SnapnSend.Modules.ImagesRepository
{
    /// <summary>
    /// The screen snaps: a saved capture opens as a new markup, a finished capture closes its
    /// window and brings the shell back, and at exit the snap folder is trimmed to the snap cache limit.
    /// </summary>
    public class ImagesRepositoryModule : IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageService _messageService;
        private readonly GlobalCommandsProxy _globalCommandsProxy;
        private DelegateCommand<object> _exitCommand;

        public ImagesRepositoryModule(IRegionManager regionManager, IEventAggregator eventAggregator, IMessageService messageService, GlobalCommandsProxy globalCommandsProxy)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _messageService = messageService;
            _globalCommandsProxy = globalCommandsProxy;
        }

        public void Initialize()
        {
            _eventAggregator.GetEvent<ScreenCaptureSavedToImageFileEvent>().Subscribe(OnScreenCaptureSaved, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<ScreenCaptureCompletedEvent>().Subscribe(OnScreenCaptureCompleted, ThreadOption.UIThread, true);

            _exitCommand = new DelegateCommand<object>(parameter => TrimCache());
            _globalCommandsProxy.ExitCommand.RegisterCommand(_exitCommand);
        }

        private void OnScreenCaptureSaved(string imageFilePath)
        {
            _eventAggregator.GetEvent<RequestFileNewFromImageEvent>().Publish(imageFilePath);
        }

        private void OnScreenCaptureCompleted(object parameter)
        {
            if (_regionManager.Regions.ContainsRegionWithName("ShellWindowRegion"))
            {
                IRegion region = _regionManager.Regions["ShellWindowRegion"];
                foreach (object view in region.Views.Where(view => view.GetType().Name == "ScreenCaptureView").ToList())
                {
                    region.Remove(view);
                }
            }
            _eventAggregator.GetEvent<RequestShellShowActivatedEvent>().Publish(null);
        }

        private void TrimCache()
        {
            string errors;
            if (!TrimImageCache(Infrastructure.Properties.Settings.Default.ImageRepositoryPath, Infrastructure.Properties.Settings.Default.SnapCacheLimitType, Infrastructure.Properties.Settings.Default.SnapCacheLimitTimeSpan, Infrastructure.Properties.Settings.Default.SnapCacheLimitSize, out errors))
            {
                _messageService.ShowError(errors);
            }
        }

        /// <summary>
        /// Newest first: with Time every snap older than the time span goes, with Size every snap
        /// past the size budget goes.
        /// </summary>
        public static bool TrimImageCache(string folder, DiskCacheLimitType limitType, TimeSpan limitTimeSpan, long limitSize, out string errors)
        {
            errors = string.Empty;
            if (limitType == DiskCacheLimitType.None || !Directory.Exists(folder))
            {
                return true;
            }

            List<FileInfo> files = new DirectoryInfo(folder).GetFiles().OrderByDescending(file => file.LastWriteTime).ToList();
            DateTime cacheLimit = DateTime.Now.Subtract(limitTimeSpan);
            long size = 0;
            foreach (FileInfo file in files)
            {
                size += file.Length;
                bool delete = limitType == DiskCacheLimitType.Time ? file.LastWriteTime < cacheLimit : size > limitSize;
                if (delete)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        errors += ex.Message + Environment.NewLine;
                    }
                }
            }
            return string.IsNullOrEmpty(errors);
        }
    }
}
