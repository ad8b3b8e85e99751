namespace ValvaRo.SharePoint.SearchUtilities
{
using System.Net;
  using ValvaRo.SharePoint.REST;

/// <summary>
/// Sharepoint User Credentials Definition
/// </summary>
  public class SharePointUserCredentials
  {
    /// <summary>
    /// Gets or sets a value indicating whether this instance is on premise site.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is on premise site; otherwise, <c>false</c>.
    /// </value>
    public bool IsOnPremiseSite { get; set; }

    /// <summary>
    /// Gets or sets the credentials.
    /// </summary>
    /// <value>
    /// The credentials.
    /// </value>
    public UserProfile.CREDENTIAL Credentials { get; set; }

    /// <summary>
    /// Gets or sets the user network credentials.
    /// </summary>
    /// <value>
    /// The user network credentials.
    /// </value>
    public ICredentials UserNetworkCredentials { get; set; }

    /// <summary>
    /// Gets or sets the authentication token as string.
    /// </summary>
    /// <value>
    /// The authentication token as string.
    /// </value>
    public string AuthTokenAsString { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointUserCredentials"/> class.
    /// </summary>
    public SharePointUserCredentials()
    {
    }
  }
}
