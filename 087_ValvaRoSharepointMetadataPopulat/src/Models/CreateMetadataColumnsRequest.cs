/*
 * Carries four strings, all set through the constructor and still settable afterwards; nothing
 * here checks them for null or empty values.
 */
namespace ValvaRo.Sharepoint.MetadataPopulator.Models
{
    public class CreateMetadataColumnsRequest
    {
        public string apiKey { get; set; }
        public string graphToken { get; set; }
        public string siteId { get; set; }
        public string listId { get; set; }
        public CreateMetadataColumnsRequest(string apiKey, string graphToken, string siteId, string listId)
        {
            this.apiKey = apiKey;
            this.graphToken = graphToken;
            this.siteId = siteId;
            this.listId = listId;
        }
    }
}
