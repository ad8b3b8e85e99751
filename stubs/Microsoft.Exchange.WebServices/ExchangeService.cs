// Stands in for Microsoft.Exchange.WebServices (the EWS Managed API): the service binding. Each call
// is posted as one JSON request to the service's Url (the stand-in server's /ews part).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1
    }

    [Flags]
    public enum TraceFlags : long
    {
        None = 0,
        EwsRequest = 1,
        EwsResponse = 2
    }

    public abstract class ExchangeCredentials
    {
        internal abstract string AuthorizationHeader { get; }
    }

    public sealed class OAuthCredentials : ExchangeCredentials
    {
        private readonly string token;

        public OAuthCredentials(string token)
        {
            this.token = token;
        }

        internal override string AuthorizationHeader => "Bearer " + token;
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        private readonly string username;
        private readonly string password;

        public WebCredentials(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        internal override string AuthorizationHeader => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
    }

    public class ServerBusyException : Exception
    {
        public ServerBusyException(string message, int backOffMilliseconds)
            : base(message)
        {
            BackOffMilliseconds = backOffMilliseconds;
        }

        public int BackOffMilliseconds { get; }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message)
            : base(message)
        {
        }
    }

    public class ExchangeService
    {
        public ExchangeService()
            : this(ExchangeVersion.Exchange2013_SP1)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
        }

        public ExchangeVersion RequestedServerVersion { get; }

        public Uri Url { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        public bool TraceEnabled { get; set; }

        public TraceFlags TraceFlags { get; set; }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            JObject reply = Call(new JObject { ["op"] = "FindItems", ["folderId"] = parentFolderId.UniqueId, ["offset"] = view.Offset, ["pageSize"] = view.PageSize });
            return new FindItemsResults<Item>(
                reply["items"].Select(i => (Item)new EmailMessage(this, (JObject)i)).ToList(),
                (bool)reply["moreAvailable"],
                (bool)reply["moreAvailable"] ? (int?)reply["nextOffset"] : null);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            JObject reply = Call(new JObject { ["op"] = "FindFolders", ["folderId"] = parentFolderId.UniqueId });
            return new FindFoldersResults(reply["folders"].Select(f => new Folder(this, (JObject)f)).ToList());
        }

        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            var alternate = (AlternateId)id;
            JObject reply = Call(new JObject { ["op"] = "ConvertId", ["id"] = alternate.UniqueId, ["format"] = destinationFormat.ToString() });
            return new AlternateId { Format = destinationFormat, Mailbox = alternate.Mailbox, UniqueId = (string)reply["id"] };
        }

        internal JObject Call(JObject call)
        {
            if (Url == null)
            {
                throw new ServiceRequestException("The Url property on the ExchangeService object must be set.");
            }

            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, Url) { Content = new StringContent(call.ToString(), Encoding.UTF8, "application/json") })
            {
                if (Credentials != null)
                {
                    request.Headers.TryAddWithoutValidation("Authorization", Credentials.AuthorizationHeader);
                }

                foreach (var header in HttpHeaders)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if ((int)response.StatusCode == 503)
                {
                    throw new ServerBusyException("The server cannot service this request right now.", 1000);
                }

                if (!response.IsSuccessStatusCode)
                {
                    throw new ServiceRequestException("The request failed. The remote server returned an error: (" + (int)response.StatusCode + ") " + response.ReasonPhrase + ".");
                }

                return JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }
    }
}
