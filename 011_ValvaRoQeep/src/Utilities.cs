namespace ValvaRo.Qeep
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using global::Common.Registry;
    using ValvaRo.Authentication;
    using Newtonsoft.Json;

    /// <summary>
    /// Utilities
    /// </summary>
    public class Utilities
    {
        #region Public Methods

        public static async Task<List<Tuple<long, string, string>>> GetLocations(string token)
        {
            Uri url = new Uri($"{UserSettings.QeepUrl}/projects");

            using (var webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);

                // Runs synchronously despite the async signature, so the returned task is already
                // complete.
                string response = webClient.DownloadString(url);

                // Each project becomes (id, "code - name", marker label). The id is parsed from
                // its text form, so a missing or non-numeric id throws.
                return (from p in JsonConvert.DeserializeObject<IEnumerable<dynamic>>(response) select new Tuple<long, string, string>(long.Parse(p.id.ToString()), $"{p.code.ToString()} - {p.name.ToString()}", "* Qeep Location * ")).ToList();
            }
        }

        public static bool Authenticate(out string token)
        {
            var source = "Qeep";
            var alias = "qeep";

            // Instatiate the authentication info
            IAuthenticationInfo authInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(source, alias);

            // Only a valid access token counts as success. Any other status gives false and an
            // empty token.
            var success = authInfo.Status == AuthenticationInfoStatus.ValidAccessToken;

            token = success ? authInfo.AuthenticationTokenAsString : string.Empty;

            return success;
        }

        #endregion
    }
}
