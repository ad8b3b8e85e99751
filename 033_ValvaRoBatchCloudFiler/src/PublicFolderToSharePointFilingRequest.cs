using Newtonsoft.Json;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// One filing request for a single public-folder item read over EWS; the JSON property names
    /// form the wire contract.
    /// </summary>
    internal class PublicFolderToSharePointFilingRequest : FilingRequest
    {
        [JsonProperty("apiVersion")]
        public int ApiVersion { get; set; }

        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("waitforoutcome")]
        public bool WaitForOutcome { get; set; }

        [JsonProperty("emailProtocol")]
        public string EmailProtocol { get; set; }

        [JsonProperty("timezoneOffset")]
        public int TimezoneOffset { get; set; }

        [JsonProperty("ewsToken")]
        public string EwsToken { get; set; }

        [JsonProperty("ewsHost")]
        public string EwsHost { get; set; }

        [JsonProperty("graphToken")]
        public string GraphToken { get; set; }

        [JsonProperty("agent")]
        public string Agent { get; set; }

        [JsonProperty("itemIds")]
        public string[] ItemIds { get; set; }

        [JsonProperty("locationDescription")]
        public string LocationDescription { get; set; }

        [JsonProperty("locationFolder")]
        public string LocationFolder { get; set; }

        [JsonProperty("locationSite")]
        public string LocationSite { get; set; }

        [JsonProperty("locationLibraryUrn")]
        public string LocationLibraryUrn { get; set; }

        [JsonProperty("afterFiling")]
        public string AfterFiling { get; set; }

        public PublicFolderToSharePointFilingRequest(string ewsToken, string ewsHost, string graphToken, string itemId, string locationDescription, string locationFolder, string locationSite, string locationLibraryUrn)
        {
            ApiVersion = 1;
            ApiKey = ApiKeys.FileEmail;
            WaitForOutcome = true;
            EmailProtocol = "ews";
            TimezoneOffset = -60;
            EwsToken = ewsToken;
            EwsHost = ewsHost;
            GraphToken = graphToken;
            Agent = "mmbatchfiler";
            ItemIds = new string[] { itemId };
            LocationDescription = locationDescription;
            LocationFolder = locationFolder;
            LocationSite = locationSite;
            LocationLibraryUrn = locationLibraryUrn;
            AfterFiling = "nothing";
        }
    }
}
