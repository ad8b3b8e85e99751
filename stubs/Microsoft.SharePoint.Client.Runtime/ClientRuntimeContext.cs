// Stands in for CSOM's ClientRuntimeContext (Microsoft.SharePoint.Client.Runtime.dll): the base of
// ClientContext, holding the site address and the hook its callers set on outgoing requests. Loaded
// objects are read when ExecuteQuery runs, through the site's REST API ("_api").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl ?? throw new ArgumentNullException(nameof(webFullUrl));
        }

        public string Url { get; }

        public bool DisableReturnValueCache { get; set; }

        /// <summary>Raised with each request before it is sent, so callers can add cookies or headers.</summary>
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        public ICredentials Credentials { get; set; }

        private readonly List<ClientObject> pending = new List<ClientObject>();

        /// <summary>Queues the object to be read by the next ExecuteQuery; every property is read.</summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
            where T : ClientObject
        {
            pending.Add(clientObject);
        }

        public IEnumerable<T> LoadQuery<T>(ClientObjectCollection<T> clientObjects)
            where T : ClientObject
        {
            Load(clientObjects);
            return clientObjects;
        }

        /// <summary>Reads the queued objects; with none queued, it only checks that the site lets the caller in.</summary>
        public void ExecuteQuery()
        {
            var batch = pending.ToArray();
            pending.Clear();
            if (batch.Length == 0)
            {
                Request("GET", "web/title", null);
            }

            foreach (ClientObject clientObject in batch)
            {
                clientObject.Retrieve();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>Sends one REST call to the site, with a JSON body or binary content; a refusal other than a sign-in failure becomes a ServerException.</summary>
        internal JObject Request(string method, string call, JObject body, byte[] content = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url.TrimEnd('/') + "/_api/" + call);
            request.Method = method;
            request.Accept = "application/json;odata=verbose";
            request.Credentials = Credentials;
            if (body != null || content != null)
            {
                request.Headers["X-RequestDigest"] = (string)Request("POST", "contextinfo", null)["d"]["GetContextWebInformation"]["FormDigestValue"];
            }

            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor(request)));
            if (method == "POST")
            {
                byte[] data = content ?? Encoding.UTF8.GetBytes(body == null ? string.Empty : body.ToString());
                request.ContentType = "application/json;odata=verbose";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return JObject.Parse(reader.ReadToEnd());
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse refused && refused.StatusCode != HttpStatusCode.Unauthorized)
            {
                using (var reader = new StreamReader(refused.GetResponseStream()))
                {
                    string text = reader.ReadToEnd();
                    throw new ServerException(text.StartsWith("{") ? (string)JObject.Parse(text).SelectToken("error.message.value") : refused.StatusDescription);
                }
            }
        }
    }
}
