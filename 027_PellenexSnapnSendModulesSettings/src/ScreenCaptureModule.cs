/*
 * Shows the screen capture view whenever a request to start capture is published, and in
 * screenshot startup mode it starts that flow itself. Initialize subscribes first and only then
 * publishes, so its own start request reaches OnStartScreenCapture. The handler places
 * ScreenCaptureView in the shell window region, and that view drives the capture from there.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Modules.Settings.Views;
using System;

namespace Pellenex.SnapnSend.Modules.Settings
{
    public class ScreenCaptureModule : IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;

        public ScreenCaptureModule(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this._regionManager = regionManager;
            this._eventAggregator = eventAggregator;
        }

        #region IModule Members

        public void Initialize()
        {
            // Handlers run on the UI thread, and the true argument keeps a strong reference to the
            // subscriber so the handler is not garbage collected.
            _eventAggregator.GetEvent<Infrastructure.GlobalEvents.RequestScreenCaptureStartEvent>().Subscribe(OnStartScreenCapture, ThreadOption.UIThread, true);

            if(GlobalProperties.Instance.StartupMode == StartupMode.Screenshot)
            {
                // In screenshot mode the shell is hidden before the start request is raised.
                _eventAggregator.GetEvent<Infrastructure.GlobalEvents.RequestShellHideEvent>().Publish(null);
                _eventAggregator.GetEvent<Infrastructure.GlobalEvents.RequestScreenCaptureStartEvent>().Publish(null);
            }
        }

        #endregion

        #region Event Handlers

        private void OnStartScreenCapture(object parameter)
        {
            // The region creates ScreenCaptureView through the container, which supplies its
            // ScreenCaptureViewModel constructor argument.
            _regionManager.RegisterViewWithRegion("ShellWindowRegion", typeof(ScreenCaptureView));
        }

        #endregion
    }
}
