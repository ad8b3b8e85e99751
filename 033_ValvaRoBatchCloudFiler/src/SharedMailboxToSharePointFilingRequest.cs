/*
 * Holds the request body for filing one shared-mailbox email into a SharePoint location. Each
 * property carries a JsonProperty name that sets its key when Json.NET serializes the request. The
 * constructor fills the caller-specific values and fixes the rest to constants.
 */
using Newtonsoft.Json;

namespace ValvaRo.BatchCloudFiler
{
    internal class SharedMailboxToSharePointFilingRequest : FilingRequest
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

        [JsonProperty("graphToken")]
        public string GraphToken { get; set; }

        [JsonProperty("agent")]
        public string Agent { get; set; }

        [JsonProperty("mailboxSmtpAddress")]
        public string MailboxSmtpAddress { get; set; }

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

        /// <summary>
        /// Only the token, mailbox, item and location come from the caller. The API version, key,
        /// wait flag, Graph protocol, agent name and after-filing action are the same for every
        /// request.
        /// </summary>
        public SharedMailboxToSharePointFilingRequest(string graphToken, string mailboxSmtpAddress, string itemId, string locationDescription, string locationFolder, string locationSite, string locationLibraryUrn)
        {
            ApiVersion = 1;
            ApiKey = ApiKeys.FileEmail;
            WaitForOutcome = true;
            EmailProtocol = "graph";
            // Fixed at -60 for every request, regardless of the machine's own time zone.
            TimezoneOffset = -60;
            GraphToken = graphToken;
            Agent = "mmbatchfiler";
            MailboxSmtpAddress = mailboxSmtpAddress;
            // One request carries exactly one item, wrapped in an array because itemIds is a list
            // in the request body.
            ItemIds = new string[] { itemId };
            LocationDescription = locationDescription;
            LocationFolder = locationFolder;
            LocationSite = locationSite;
            LocationLibraryUrn = locationLibraryUrn;
            AfterFiling = "nothing";
        }
    }
}
