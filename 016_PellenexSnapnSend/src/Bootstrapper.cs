/*
 * Configures the Unity-based composite application and registers its services as container-wide
 * singletons. The mail service comes from OutlookEmailLib when that assembly loads, and a built-in
 * one is used otherwise. It maps windows to a custom region adapter, then builds the Shell and the
 * module catalog. The Shell is shown unless the startup mode is Settings, and event subscriptions
 * let other code hide, show, activate or exit it. Exit requests from the event aggregator or from
 * the message processor's Shutdown event all pass through the global exit command, where settings
 * are saved and the app shuts down unless AbortShutdown is set.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.UnityExtensions;
using Unity;
using Unity.Lifetime;
using Microsoft.Practices.Composite.Events;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Modules.ImagesRepository;
using Pellenex.SnapnSend.Modules.MarkupsRepository;
using Pellenex.SnapnSend.Modules.Settings;
using Pellenex.SnapnSend.Modules.Editor;
using Pellenex.Wpf.Themes.CustomWindow;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend
{
    class Bootstrapper : UnityBootstrapper
    {
        #region Fields

        #region DelegateCommand Fields
        private DelegateCommand<object> _exitCommand;
        #endregion

        #endregion

        #region Properties

        #region DelegateCommand Properties
        public DelegateCommand<object> ExitCommand
        {
            get
            {
                // Created on first access, so the same instance is returned each time and is the
                // one registered with the global command.
                if (this._exitCommand == null)
                {
                    this._exitCommand = new DelegateCommand<object>(this.ExitCommand_Execute);
                }
                return this._exitCommand;
            }
        }
        #endregion
        #endregion

        Shell _shellView;
        IEventAggregator _eventAggregator;
        Pellenex.SnapnSendLib.WindowMessageProcessor _messageProcessor;

        #region Protected Methods

        protected override void ConfigureContainer()
        {
            // ContainerControlledLifetimeManager makes each resolve return one shared instance.
            Container.RegisterType<SnapnSendLib.Services.IMessageService, SnapnSendLib.Services.MessageService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SnapnSendLib.Services.IFileDialogService, SnapnSendLib.Services.FileDialogService>(new ContainerControlledLifetimeManager());

            try
            {
                // The mail service type is loaded by name at run time; if loading or registering
                // it throws, the catch registers the built-in MailMessageService instead.
                Type obj = Assembly.Load("OutlookEmailLib").GetType("Pellenex.OutlookEmailLib.OutlookMailMessageService");

                Container.RegisterType(typeof(SnapnSendLib.Services.IMailMessageService), obj, new ContainerControlledLifetimeManager());
            }
            catch (Exception)
            {
                // To register mail message service client.
                Container.RegisterType<SnapnSendLib.Services.IMailMessageService, SnapnSendLib.Services.MailMessageService>(new ContainerControlledLifetimeManager());
            }

            base.ConfigureContainer();
        }

        // This is the single point of control for deciding which window adapater to use. All windows are handled by this adapter.
        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var regionAdapterMappings = UnityContainerHelper.TryResolve<RegionAdapterMappings>(Container);
            var regionBehaviorFactory = UnityContainerHelper.TryResolve<IRegionBehaviorFactory>(Container);
            // The adapter gets the ForceSoftwareRendering setting, and it is mapped to Window only
            // when both lookups succeed; otherwise windows keep whatever mapping the base
            // provides.
            var windowAdaptor = new SnapnSendLib.WindowRegionAdapter(regionBehaviorFactory, null, Infrastructure.Properties.Settings.Default.ForceSoftwareRendering);

            if (regionAdapterMappings != null && regionBehaviorFactory != null)
            {
                regionAdapterMappings.RegisterMapping(typeof(Window), windowAdaptor);
            }

            return base.ConfigureRegionAdapterMappings();
        }

        protected override DependencyObject CreateShell()
        {
            // set up single instance hooks (for subsequent runs and queried activation)
            _eventAggregator = Container.Resolve<IEventAggregator>();
            // ThreadOption.UIThread runs the handler on the UI thread, and
            // keepSubscriberReferenceAlive true holds a strong reference so the subscription is
            // not lost to garbage collection.
            _eventAggregator.GetEvent<RequestShellHideEvent>().Subscribe(OnHideShell, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<RequestShellShowEvent>().Subscribe(OnShowShell, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<RequestShellShowActivatedEvent>().Subscribe(OnShowActivatedShell, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<RequestApplicationExitEvent>().Subscribe(OnExit, ThreadOption.UIThread, true);

            // get shell
            _shellView = Container.Resolve<Shell>();

            // show shell unless settings interrupt startup
            if (GlobalProperties.Instance.StartupMode != StartupMode.Settings)
            {
                // In Settings mode the shell is created but stays hidden until a
                // RequestShellShowEvent or RequestShellShowActivatedEvent shows it.
                _shellView.Show();
            }

            // client message proccessor handling IPC windows message between Snap'n'Sned and Dispatcher
            _messageProcessor = new SnapnSendLib.WindowMessageProcessor(_shellView);
            // The processor is built after the shell so it can work with the shell's window.
            _messageProcessor.Shutdown += new EventHandler(_messageProcessor_Shutdown);

            return _shellView;
        }

        // We need to handle the shutdown message from the dispatcher
        private void _messageProcessor_Shutdown(object sender, EventArgs e)
        {
            // Unsubscribing first means a repeated shutdown message publishes the exit event only
            // once.
            _messageProcessor.Shutdown -= new EventHandler(_messageProcessor_Shutdown);
            _eventAggregator.GetEvent<RequestApplicationExitEvent>().Publish(null);
        }

        /// <summary>
        /// All five modules are referenced by type, so their assemblies must be referenced by this
        /// project.
        /// </summary>
        protected override IModuleCatalog GetModuleCatalog()
        {
            var moduleCatalog = new ModuleCatalog();

            // add modules to catalog as required
            moduleCatalog.AddModule(typeof(SettingsModule));
            moduleCatalog.AddModule(typeof(ScreenCaptureModule));
            moduleCatalog.AddModule(typeof(MarkupsRepositoryModule));
            moduleCatalog.AddModule(typeof(EditorModule));
            moduleCatalog.AddModule(typeof(ImagesRepositoryModule));

            return moduleCatalog;
        }

        protected override void InitializeModules()
        {
            // Close the splash screen before the modules are initialised
            SplashScreenHelper.Instance.CloseSplashScreen();

            // The exit command is registered after base initialization, so it joins the composite
            // command after any handlers the modules registered.
            base.InitializeModules();

            // now wire down the global command
            Container.Resolve<GlobalCommandsProxy>().ExitCommand.RegisterCommand(ExitCommand);
        }

        #endregion

        #region Private Methods

        #region ApplicationCommand Definitions
        /// <summary>
        /// With AbortShutdown set, the flag is reset and the app keeps running, so one abort
        /// cancels only one exit attempt.
        /// </summary>
        private void ExitCommand_Execute(object parameter)
        {
            // last chance to abort shutdown
            if (!GlobalProperties.Instance.AbortShutdown)
            {

                // only save default settings
                try
                {
                    Infrastructure.Properties.Settings.Default.Save();
                }
                catch (System.Configuration.ConfigurationException e)
                {
                    // Only ConfigurationException is caught; after showing it, shutdown still
                    // proceeds.
                    MessageBox.Show(e.BareMessage, "Snap'n'Send");
                }

                // exit app
                Application.Current.Shutdown();                
            }
            else
            {
                // allow abort
                GlobalProperties.Instance.AbortShutdown = false;
            }
        }

        /// <summary>
        /// Exit events go through the global exit command, so the modules' exit handlers run and
        /// then this one, where AbortShutdown and the settings save apply.
        /// </summary>
        private void OnExit(object parameter)
        {
            // force shutdown proccess
            Container.Resolve<GlobalCommandsProxy>().ExitCommand.Execute(null);
        }

        private void OnHideShell(object parameter)
        {
            // hide shell
            if (_shellView != null)
            {
                // Hiding also removes the taskbar entry; OnShowShell restores it.
                _shellView.ShowInTaskbar = false;
                _shellView.Hide();
            }
        }

        private void OnShowActivatedShell(object parameter)
        {
            if (_shellView != null) 
            {
                OnShowShell(null);
                // Activate comes after Show so the visible shell is brought to the foreground.
                _shellView.Activate();
            }
        }

        private void OnShowShell(object parameter)
        {
            // show shell
            if (_shellView != null)
            {
                _shellView.ShowInTaskbar = true;
                _shellView.Show();
            }
        }

        #endregion

        #endregion
    }
}
