/*
 * Both values have only getters, so they are fixed by the constructor and cannot change
 * afterwards.
 */
namespace ValvaRo.Sharepoint.MetadataPopulator.Models.Models
{
    public class MMO365ValidateUserRequest
    {
        public string apiKey { get; }
        public string graphToken { get; }
        public MMO365ValidateUserRequest(string apiKey, string graphToken)
        {
            this.apiKey = apiKey;
            this.graphToken = graphToken;
        }
    }
}
