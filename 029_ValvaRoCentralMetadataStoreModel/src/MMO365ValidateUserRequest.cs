/*
 * Carries the two values needed to validate a user; both are set once in the constructor and have
 * no setters.
 */
namespace ValvaRo.CentralMetadataStore.Models
{
  public class MMO365ValidateUserRequest
  {
    public MMO365ValidateUserRequest(string apiKey, string graphToken)
    {
      this.apiKey = apiKey;
      this.graphToken = graphToken;
    }

    public string apiKey { get; }
    public string graphToken { get; }
  }
}
