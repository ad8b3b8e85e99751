/*
 * Carries four string settings that Newtonsoft.Json maps to lowercase JSON keys such as "host" and
 * "auth".
 */
using Newtonsoft.Json;

namespace ValvaRo.BatchCloudFiler
{
    internal class EwsConfig
    {
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("token")] public string Token { get; set; }
        [JsonProperty("host")] public string Host { get; set; }
        [JsonProperty("auth")] public string Auth { get; set; }
    }
}
