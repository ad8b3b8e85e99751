/*
 * Hooks the settings screen into the shell. Initialize subscribes to the edit-settings request
 * event, then publishes that event itself when the application was started in settings mode, so
 * the subscription must come first or that request would go unheard. Each request reaches
 * OnEditSettings, but only the first one registers SettingsView with the shell's main region.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Unity;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Infrastructure.Properties;
using Pellenex.SnapnSend.Modules.Settings.Views;
using Pellenex.SnapnSend.Modules.Settings.ViewModels;

namespace Pellenex.SnapnSend.Modules.Settings
{
    public class SettingsModule : IModule
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private bool _settingsViewRegistered;

        public SettingsModule(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
        }

        public void Initialize()
        {
            // UIThread runs the handler on the UI thread, and the final true keeps a strong
            // reference, so the subscription does not depend on anything else holding this module.
            _eventAggregator.GetEvent<RequestEditSettingsEvent>().Subscribe(OnEditSettings, ThreadOption.UIThread, true);

            if (Infrastructure.GlobalProperties.Instance.StartupMode == Infrastructure.StartupMode.Settings)
            {
                _eventAggregator.GetEvent<RequestEditSettingsEvent>().Publish(null);
            }
        }

        private void OnEditSettings(object parameter)
        {
            // The view type is registered with the shell region on the first publish only.
            if (_settingsViewRegistered)
            {
                return;
            }
            _settingsViewRegistered = true;
            _regionManager.RegisterViewWithRegion("ShellWindowRegion", typeof(SettingsView));
        }
    }
}
