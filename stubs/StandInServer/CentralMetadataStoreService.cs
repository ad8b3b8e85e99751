// Stands in for the user validation service, the central metadata store and the central index. Accepted graph
// tokens are listed one a line in ".users"; "validateuser" answers with this service's store ("cms") and index
// ("ci") addresses and the service API's ("apibase", the cloud service's prefix given to it). Each document is a JSON file in "cms" or "ci", named from its Id; sessions are files in
// "sessions" and each query's result list (document file names, in order) is a file in "handles".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class CentralMetadataStoreService
    {
        private readonly string folder;
        private readonly string prefix;
        private readonly string apiPrefix;
        private readonly object sync = new object();

        public CentralMetadataStoreService(string folder, string prefix, string apiPrefix)
        {
            this.folder = folder;
            this.prefix = prefix;
            this.apiPrefix = apiPrefix;
            foreach (string sub in new[] { "cms", "ci", "sessions", "handles" })
                Directory.CreateDirectory(Path.Combine(folder, sub));
        }

        public void Handle(HttpListenerContext context)
        {
            lock (sync)
            {
                string call = context.Request.Url.AbsolutePath.Substring(prefix.Length).Trim('/').ToLowerInvariant();
                JObject request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request = JObject.Parse(reader.ReadToEnd());
                string token = call == "validateuser" ? (string)request["graphToken"] : (context.Request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
                string users = Path.Combine(folder, ".users");
                bool known = !string.IsNullOrEmpty(token) && File.Exists(users) && File.ReadAllLines(users).Contains(token);
                JObject response;
                if (call == "validateuser")
                {
                    string root = context.Request.Url.GetLeftPart(UriPartial.Authority) + prefix;
                    response = new JObject { ["authorised"] = known, ["apibase"] = context.Request.Url.GetLeftPart(UriPartial.Authority) + apiPrefix + "/", ["cmsapibase"] = root + "/cms", ["ciapibase"] = root + "/ci" };
                }
                else if (!known)
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                else if (call == "ci/documents/addorupdate")
                {
                    response = Reply("DocumentsAddOrUpdateResponse", Store("ci", request));
                }
                else
                {
                    string session = (string)request["SessionKey"];
                    if (call.StartsWith("cms/") && call != "cms/session/initialize" && (string.IsNullOrEmpty(session) || !File.Exists(Path.Combine(folder, "sessions", session))))
                    {
                        context.Response.StatusCode = 403;
                        return;
                    }

                    response = Call(call, request);
                    if (response == null)
                    {
                        context.Response.StatusCode = 404;
                        return;
                    }
                }

                byte[] data = Encoding.UTF8.GetBytes(response.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
        }

        private JObject Call(string call, JObject request)
        {
            switch (call)
            {
                case "cms/session/initialize":
                    string key = Guid.NewGuid().ToString("N");
                    File.WriteAllText(Path.Combine(folder, "sessions", key), string.Empty);
                    return Reply("SessionInitializeResponse", new JObject { ["SessionKey"] = key });
                case "cms/session/terminate":
                    File.Delete(Path.Combine(folder, "sessions", (string)request["SessionKey"]));
                    return Reply("SessionTerminateResponse", new JObject());
                case "cms/documents/addorupdate":
                    return Reply("DocumentsAddOrUpdateResponse", Store("cms", request));
                case "cms/documents/query":
                    return Reply("DocumentsQueryResponse", Query(request));
                case "cms/documents/results":
                    string[] names = File.ReadAllLines(Path.Combine(folder, "handles", Path.GetFileName((string)request["Handle"])));
                    var results = names.Skip((int)request["StartIndex"]).Take((int)request["MaxCount"]).Select(n => JObject.Parse(File.ReadAllText(Path.Combine(folder, "cms", n))));
                    return Reply("DocumentsResultsResponse", new JObject { ["Handle"] = request["Handle"], ["StartIndex"] = request["StartIndex"], ["Results"] = new JArray(results) });
                default:
                    return null;
            }
        }

        private JObject Store(string store, JObject request)
        {
            foreach (JObject document in request["Documents"] ?? new JArray())
            {
                string name;
                using (var md5 = MD5.Create())
                    name = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes((string)document["Id"] ?? string.Empty))).Replace("-", string.Empty) + ".json";
                File.WriteAllText(Path.Combine(folder, store, name), document.ToString());
            }

            return new JObject();
        }

        /// <summary>Filters on the LastWriteTime range and the location folder names, then sorts on the asked column.</summary>
        private JObject Query(JObject request)
        {
            var fields = (JObject)request["Fields"] ?? new JObject();
            var folders = (request["LocationFolderNames"] ?? new JArray()).Select(f => (string)f).ToList();
            var found = new List<KeyValuePair<string, JObject>>();
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "cms"), "*.json"))
            {
                var document = JObject.Parse(File.ReadAllText(file));
                if (folders.Count > 0 && !folders.Contains((string)document["LocationFolderName"]))
                    continue;
                if (!Within(document["LastWriteTime"], fields["StartLastWriteTime"], fields["EndLastWriteTime"]))
                    continue;
                found.Add(new KeyValuePair<string, JObject>(Path.GetFileName(file), document));
            }

            var sort = request["Sort"] as JObject;
            if (sort != null)
            {
                found = found.OrderBy(d => d.Value[(string)sort["Column"]]?.ToString(Newtonsoft.Json.Formatting.None), StringComparer.Ordinal).ToList();
                if ((string)sort["Order"] == "Descending")
                    found.Reverse();
            }

            string handle = Guid.NewGuid().ToString("N");
            File.WriteAllLines(Path.Combine(folder, "handles", handle), found.Select(d => d.Key));
            return new JObject { ["Handle"] = handle, ["Count"] = found.Count };
        }

        private static bool Within(JToken value, JToken start, JToken end)
        {
            DateTime time = Time(value) ?? DateTime.MinValue;
            DateTime? from = Time(start), to = Time(end);
            return (from == null || time >= from) && (to == null || time <= to);
        }

        /// <summary>"minimum"/"maximum" or a missing value mean no bound; times without a zone are taken as UTC.</summary>
        private static DateTime? Time(JToken token)
        {
            DateTime time;
            if (token == null || !DateTime.TryParse(token.Type == JTokenType.Date ? ((DateTime)token).ToString("o") : (string)token, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out time))
                return null;
            return time;
        }

        private static JObject Reply(string type, JObject body)
        {
            body["Format"] = 1;
            body["Type"] = type;
            return body;
        }
    }
}
