/*
 * Holds the CMS database connection settings. Every value except TestRun is a string, including
 * the keep-alive, timeout and command-timeout defaults of "0", "15" and "30".
 */
namespace ValvaRo.AutoDiscovery
{
    public class CmsDatabaseSettings
    {
        public bool TestRun { get; set; }
        public string Host { get; set; } = "";
        public string Database { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string KeepAlive { get; set; } = "0";
        public string Timeout { get; set; } = "15";
        public string CommandTimeout { get; set; } = "30";
    }
}
