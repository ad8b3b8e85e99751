using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Plain Graph REST calls on the signed-in user's mailbox, with the token of
    /// <see cref="AuthenticationHelper"/>.
    /// </summary>
    public class GraphRest
    {
        public Dictionary<string, string> GetEmailItemProperties(string itemId)
        {
            JObject message = Send(HttpMethod.Get, "/me/messages/" + Uri.EscapeDataString(itemId) + "?$select=subject,toRecipients,from", null);
            return new Dictionary<string, string>
            {
                { "subject", (string)message["subject"] },
                { "to", string.Join("; ", (message["toRecipients"] as JArray ?? new JArray()).Select(r => (string)r["emailAddress"]?["name"])) },
                { "from", (string)message["from"]?["emailAddress"]?["name"] },
            };
        }

        /// <summary>
        /// Translates a Graph REST id into the hex MAPI entry id; <paramref name="mailbox"/> null means
        /// the signed-in user's own mailbox.
        /// </summary>
        public string ConvertGraphIdtoEntryId(string itemId, string mailbox)
        {
            var body = new JObject
            {
                ["inputIds"] = new JArray(itemId),
                ["sourceIdType"] = "restId",
                ["targetIdType"] = "entryId",
            };
            JObject result = Send(HttpMethod.Post, (mailbox == null ? "/me" : "/users/" + Uri.EscapeDataString(mailbox)) + "/translateExchangeIds", body);
            string entryId = (string)result["value"]?.FirstOrDefault()?["targetId"];
            if (string.IsNullOrEmpty(entryId))
            {
                return string.Empty;
            }

            // The entry id comes URL-safe base64 with the count of stripped "=" as a last digit.
            int padding = entryId[entryId.Length - 1] - '0';
            string base64 = entryId.Substring(0, entryId.Length - 1).Replace('-', '+').Replace('_', '/') + new string('=', padding);
            return BitConverter.ToString(Convert.FromBase64String(base64)).Replace("-", string.Empty);
        }

        private static JObject Send(HttpMethod method, string path, JObject body)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, global::Common.Registry.UserSettings.GraphBaseUrl.TrimEnd('/') + path))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AuthenticationHelper.GetTokenForUserAsync().GetAwaiter().GetResult());
                if (body != null)
                {
                    request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                }

                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                return JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }
    }
}
