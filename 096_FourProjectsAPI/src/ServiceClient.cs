// Client of the ViewPoint For Projects (4Projects) API services: JSON requests to {ViewPointApiUrl}/{operation}
// with the session token; a failed call becomes a FaultException<FaultInfo> with the service's error number.
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using Common.Registry;
using FourProjectsAPI.STSService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FourProjectsAPI
{
    internal static class ServiceClient
    {
        public static T Call<T>(string operation, object request, string token)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Send(operation, "POST", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)), token)));
        }

        public static byte[] Send(string operation, string method, byte[] body, string token)
        {
            var request = (HttpWebRequest)WebRequest.Create(UserSettings.ViewPointApiUrl.TrimEnd('/') + "/" + operation);
            request.Method = method;
            request.Headers["Authorization"] = token ?? string.Empty;
            if (body != null)
            {
                request.ContentType = "application/json";
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    var fault = JObject.Parse(Encoding.UTF8.GetString(Read(response)));
                    throw new FaultException<FaultInfo>(new FaultInfo { Number = (int)fault["Number"] }, (string)fault["Message"]);
                }
            }
        }

        private static byte[] Read(HttpWebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
