using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.FilingUI.Model;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// The ValvaRo managed Outlook add-in. Outlook creates it by its ProgID, connects it, asks it
    /// for the ribbon of each window and calls the ribbon callbacks on it by name.
    /// </summary>
    [ComVisible(true)]
    [ProgId("ValvaRo.Managed")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// The shared memory the running ValvaRo module publishes; without it the add-in's
        /// commands cannot reach the module.
        /// </summary>
        private const string ModuleProtectionKey = "BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4";

        private static StartupController startupController;

        private static bool enabled;

        /// <summary>
        /// Runs the cache filer: caches the marked items' messages and files them, once a minute.
        /// </summary>
        private static System.Threading.Timer filerTimer;

        private static bool filerCleanedUp;

        /// <summary>
        /// The Outlook application the add-in is connected to.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.Application Application { get; private set; }

        /// <summary>
        /// The major version of that Outlook (14 = 2010, 15 = 2013, 16 = 2016 and later).
        /// </summary>
        public static int OutlookVersion { get; private set; }

        /// <summary>
        /// True from a successful start until shutdown; Outlook events are ignored outside it.
        /// </summary>
        public static bool IsEnabled
        {
            get { return enabled; }
        }

        /// <summary>
        /// True while the add-in is enabled and the ValvaRo module answers; commands need both.
        /// </summary>
        public static bool IsActive()
        {
            return enabled && Cyredor.ProtectionHelper.isSharedMemoryProtectionValid(ModuleProtectionKey);
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Application = (Microsoft.Office.Interop.Outlook.Application)application;
            OutlookVersion = int.Parse(Application.Version.Split('.')[0], CultureInfo.InvariantCulture);
            ManagedAddInLogger.Instance.Log("Connecting to Outlook " + Application.Version, connectMode.ToString(), ReportLevelType.Info);

            try
            {
                // The data folder of the stores, filer and item databases, which a new profile lacks.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Pellenex.ValvaRo.StoresDb.Stores.DatabasePath));
                startupController = new StartupController("ValvaRo", Assembly.GetExecutingAssembly());
                StartManagers();
                enabled = true;
            }
            catch (Exception ex)
            {
                ManagedAddInLogger.Instance.Log(Resource1.ErrorInitialiseAddin, ex, ReportLevelType.Error);
                Shutdown();
            }
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            Shutdown();
            ManagedAddInLogger.Instance.Log("Disconnected from Outlook", removeMode.ToString(), ReportLevelType.Info);
            ManagedAddInLogger.Instance.Flush();
            Application = null;
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
            ManagedAddInLogger.Instance.Log("Outlook startup complete", enabled ? "enabled" : "disabled", ReportLevelType.Info);
            if (enabled)
            {
                filerTimer = new System.Threading.Timer(state => RunCacheFiler(), null, TimeSpan.Zero, System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// One pass of the cache filer; the first pass also clears out cancelled items and cache
        /// files no item refers to. The next pass is due a minute after this one ends.
        /// </summary>
        private static void RunCacheFiler()
        {
            try
            {
                if (!filerCleanedUp)
                {
                    filerCleanedUp = true;
                    using (var sanitiser = new CacheFiler.Sanitiser())
                    {
                        sanitiser.CancelOldItems(0);
                        sanitiser.PurgeUnreferencedCacheCommand();
                    }
                }

                using (var processor = new CacheFiler.Processor())
                {
                    processor.CacheItems();
                    processor.FileItems(false, false);
                }
            }
            catch (Exception ex)
            {
                ManagedAddInLogger.Instance.Log("Cache filer", ex, ReportLevelType.Error);
            }
            finally
            {
                filerTimer?.Change(TimeSpan.FromMinutes(1), System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        public void OnBeginShutdown(ref Array custom)
        {
            Shutdown();
        }

        /// <summary>
        /// The ribbon XML for an Outlook window type; windows the add-in does not extend get none.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            string ribbonXml;
            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    ribbonXml = Resource1.ExplorerRibbon;
                    AddContextualTabs(ref ribbonXml);
                    break;
                case "Microsoft.Outlook.Mail.Read":
                case "Microsoft.Outlook.MeetingRequest.Read":
                    ribbonXml = Resource1.InspectorRibbon;
                    break;
                case "Microsoft.Outlook.Mail.Compose":
                    ribbonXml = Resource1.ComposeRibbon;
                    break;
                case "Microsoft.Outlook.Appointment":
                    ribbonXml = Resource1.AppointmentRibbon;
                    break;
                case "Microsoft.Mso.IMLayerUI":
                    ribbonXml = Resource1.ContactContextMenu;
                    break;
                default:
                    ribbonXml = string.Empty;
                    break;
            }

            ManagedAddInLogger.Instance.Log("Ribbon requested", ribbonID, ReportLevelType.Debug);
            return ribbonXml;
        }

        /// <summary>
        /// Creates the managers that follow Outlook's windows (explorers, inspectors, the toolbar
        /// of Outlook versions before the explorer ribbon, the folder context menu).
        /// </summary>
        partial void StartManagers();

        partial void StopManagers();

        /// <summary>
        /// Adds the inline-response and appointment tab sets to the explorer ribbon.
        /// </summary>
        partial void AddContextualTabs(ref string ribbonXml);

        /// <summary>
        /// Stops the managers and the add-in's modules once; later calls do nothing.
        /// </summary>
        private void Shutdown()
        {
            enabled = false;
            System.Threading.Interlocked.Exchange(ref filerTimer, null)?.Dispose();
            if (startupController != null)
            {
                StopManagers();
                startupController.Dispose();
                startupController = null;
            }
        }
    }
}
