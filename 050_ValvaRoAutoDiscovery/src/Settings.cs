/*
 * Groups all the settings sections into one object. Each section starts as a fresh default
 * instance, so no section is null unless it is replaced later.
 */
namespace ValvaRo.AutoDiscovery
{
    public class Settings
    {
        public GeneralSettings General { get; set; } = new GeneralSettings();
        public SharedConfigSettings SharedConfig { get; set; } = new SharedConfigSettings();
        public AutoDiscoverySettings AutoDiscovery { get; set; } = new AutoDiscoverySettings();
        public CmsDatabaseSettings CmsDatabase { get; set; } = new CmsDatabaseSettings();
        public TelemetrySettings Telemetry { get; set; } = new TelemetrySettings();
    }
}
