/*
 * Sets up the Graph-based manager for the "exchange" protocol, since the base constructor
 * lower-cases "Exchange". The client identifier comes from user settings, or a fixed identifier
 * when the setting is blank or whitespace. It uses the Outlook "/.default" scope and its own
 * dialog title, and clears performHostnameCheck.
 */
namespace ValvaRo.Authentication.Credential
{
    using global::Common.Registry;

    /// <summary>
    /// Handles authentication for Exchange; obtains an Exchange-scoped token.
    /// </summary>
    public class ExchangeCredentialManager : GraphCredentialManagerBase
    {
        private static readonly string _protocol = "Exchange";

        public ExchangeCredentialManager()
            : base(_protocol)
        {
            var clientId = UserSettings.ExchangeCredentialManagerClientId;
            if (string.IsNullOrWhiteSpace(clientId))
                clientId = "00000000-0000-0000-0000-000000000000";

            var exchangeScopes = new[] { "https://outlook.office365.com/.default" };

            this.clientId = clientId;
            this.scopes = exchangeScopes;
            this.title = "Exchange Authentication";

            performHostnameCheck = false;
        }
    }
}
