using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Pellenex.ValvaRo.SharePoint.Base {
    /// <summary>
    /// HttpClient whose handler supplies authentication and the Accept header. Every constructor
    /// sets BaseAddress to the web URI.
    /// </summary>
    public class SharepointHttpClient : HttpClient
    {
        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClient class.
        /// Default this takes authentication format as JSONVERBOSE
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="credentials">User credentials in ICredentials type argument</param>
        public SharepointHttpClient(Uri webUri, ICredentials credentials) : 
            base(new SharepointHttpClientHandler(webUri, credentials))
        {
            this.BaseAddress = webUri;
        }

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClient class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="authCookieAsString">Authentication cookie string required to access SharePoint site</param>
        public SharepointHttpClient(Uri webUri, string authCookieAsString) : 
            base(new SharepointHttpClientHandler(webUri, authCookieAsString))
        {
            this.BaseAddress = webUri;
        }

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClient class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="credentials">User credentials in ICredentials type argument</param>
        /// <param name="formatType">Authentication request format type</param>
        public SharepointHttpClient(Uri webUri, ICredentials credentials, FormatType formatType) :
            base(new SharepointHttpClientHandler(webUri, credentials, formatType))
        {
            this.BaseAddress = webUri;
        }

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClient class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="authCookieAsString">Authentication cookie string required to access SharePoint site</param>
        /// <param name="formatType">Authentication request format type</param>
        public SharepointHttpClient(Uri webUri, string authCookieAsString, FormatType formatType) :
            base(new SharepointHttpClientHandler(webUri, authCookieAsString, formatType))
        {
            this.BaseAddress = webUri;
        }

        /// <summary>
        /// Executes a SharePoint request with the specified HTTP method and relative url together with the JSON formatted payload
        /// </summary>
        /// <typeparam name="T">The type of the payload</typeparam>
        /// <param name="requestUri">The relative url</param>
        /// <param name="method">HTTP method, only [POST] and [GET] is allowed</param>
        /// <param name="headers">HTTP headers</param>
        /// <param name="payload">JSON formatted payload</param>
        /// <returns>The response payload as string in the JSON object format</returns>
        public JObject ExecuteJson<T>(string requestUri, HttpMethod method, IDictionary<string, string> headers, T payload)
        {
            HttpResponseMessage response;

            // Only POST and GET are handled. Any other method throws NotSupportedException before
            // a request is sent.
            switch (method.Method)
            {
                case "POST":
                    StringContent content = new StringContent(JsonConvert.SerializeObject((object)payload));
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json;odata=verbose");
                    // A write needs a form digest, so each POST first makes a separate POST to
                    // contextinfo. The digest and caller headers are set on this request only.
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
                    request.Headers.Add("X-RequestDigest", RequestFormDigest());
                    if (headers != null)
                    {
                        foreach (var entry in headers)
                        {
                            request.Headers.Add(entry.Key, entry.Value);
                        }
                    }

                    // .Result blocks the calling thread. A failure in sending surfaces wrapped in
                    // an AggregateException.
                    response = this.SendAsync(request).Result;
                    break;
                case "GET":
                    response = this.GetAsync(requestUri).Result;
                    break;
                default:
                    throw new NotSupportedException(string.Format("Method {0} is not supported", method.Method));
            }

            // A non-success status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();
            string responseBody = response.Content.ReadAsStringAsync().Result;
            // An empty body gives an empty JObject instead of a parse error. A body that is not a
            // JSON object, such as an array, makes JObject.Parse throw.
            return !string.IsNullOrEmpty(responseBody) ? JObject.Parse(responseBody) : new JObject();
        }

        /// <summary>
        /// Executes a SharePoint request with the specified HTTP method, relative url and JSON formatted payload
        /// </summary>
        /// <typeparam name="T">The type of the payload</typeparam>
        /// <param name="requestUri">The relative url</param>
        /// <param name="method">HTTP method, only [POST] and [GET] is allowed</param>
        /// <param name="payload">JSON formatted payload</param>
        /// <returns>The response payload as string in the JSON object format</returns>
        public JObject ExecuteJson<T>(string requestUri, HttpMethod method, T payload)
        {
            return ExecuteJson(requestUri, method, null, payload);
        }

        /// <summary>
        /// Gets a SharePoint response with the specified relative url
        /// </summary>
        /// <param name="requestUri">The relative url</param>
        /// <returns>The response payload as string in the JSON object format</returns>
        public JObject ExecuteJson(string requestUri)
        {
            // The payload is null and is never serialized on the GET path.
            return ExecuteJson<string>(requestUri, HttpMethod.Get, null, null);
        }

        /// <summary>
        /// Executes a SharePoint request with the specified method and relative url together with the JSON formatted payload
        /// </summary>
        /// <typeparam name="T">The type of the payload</typeparam>
        /// <param name="requestUri">The relative url</param>
        /// <param name="method">HTTP method, only [POST] and [GET] is allowed</param>
        /// <param name="headers">HTTP headers</param>
        /// <param name="payload">JSON formatted payload</param>
        /// <returns>The response payload as in the Stream object format</returns>
        public Task<Stream> ExecuteBinaryStream<T>(string requestUri, HttpMethod method, IDictionary<string, string> headers, T payload)
        {
            Task<HttpResponseMessage> response = null;

            switch (method.Method)
            {
                case "POST":
                    StringContent content = new StringContent(JsonConvert.SerializeObject((object)payload));
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json;odata=verbose");
                    
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
                    request.Headers.Add("X-RequestDigest", RequestFormDigest());

                    if (headers != null)
                    {
                        foreach (var entry in headers)
                        {
                            request.Headers.Add(entry.Key, entry.Value);
                        }
                    }

                    // The task is not awaited here. The status check below blocks on it.
                    response = this.SendAsync(request);
                    break;
                case "GET":
                    response = this.GetAsync(requestUri);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Method {0} is not supported", method.Method));
            }

            // Each case either assigns the task or throws, so it is never null at this point.
            if (response != null)
            {
                response.Result.EnsureSuccessStatusCode();
            }
            // Only the body stream task is returned. Reading and disposing the stream is left to
            // the caller.
            return response.Result.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// Requests the form digest
        /// </summary>
        /// <returns>The form digest value</returns>
        public string RequestFormDigest()
        {
            // The digest comes from "<BaseAddress>/_api/contextinfo", requested with an empty POST
            // body.
            string webUri = string.Format("{0}/_api/contextinfo", this.BaseAddress);
            var response = PostAsync(webUri, new StringContent(string.Empty)).Result;
            response.EnsureSuccessStatusCode();
            JObject json = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            // This path matches the odata=verbose response shape. The handler sends that Accept
            // header only when FormatType is JsonVerbose.
            return json["d"]["GetContextWebInformation"]["FormDigestValue"].ToString();
        }
    }
}
