// Stands in for the ValvaRo Now API (GET api/connection: the Web PubSub address of the signed-in user's hub) and
// for the Azure Web PubSub service behind it, under the prefix /now. The service's REST call
// "POST api/hubs/{hub}/:send" puts the body, as one message, in the queue of every open connection of the hub.
// A client connects over plain HTTP with the access URI it was given: POST opens a connection, GET with its
// connectionId waits up to 20 seconds for its messages (a JSON array of their texts), DELETE closes it. The
// issued access tokens are kept in "tokens" (one a line), each connection is a folder below "hubs/{hub}" and
// each queued message a file in it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class NowService
    {
        private const string Hub = "now";
        private readonly object sync = new object();
        private readonly string root;
        private readonly string prefix;

        public NowService(string folder, string prefix)
        {
            this.root = folder;
            this.prefix = prefix;
            Directory.CreateDirectory(Path.Combine(folder, "hubs"));
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string call = request.Url.AbsolutePath.Substring(prefix.Length).Trim('/');
            string method = request.HttpMethod.ToUpperInvariant();
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            string authorization = request.Headers["Authorization"] ?? string.Empty;
            bool bearer = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && authorization.Substring(7).Trim().Length > 0;
            if (call == "api/connection" && method == "GET")
            {
                if (!bearer)
                {
                    context.Response.StatusCode = 401;
                    Http.Write(context, new JObject { ["success"] = false, ["error"] = "Sign-in required" });
                    return;
                }

                string token = Guid.NewGuid().ToString("N");
                lock (sync)
                    File.AppendAllText(Path.Combine(root, "tokens"), token + "\n");
                string uri = request.Url.GetLeftPart(UriPartial.Authority) + prefix + "/client/hubs/" + Hub + "?access_token=" + token;
                Http.Write(context, new JObject { ["success"] = true, ["data"] = new JObject { ["clientAccessUri"] = uri } });
            }
            else if (call.StartsWith("api/hubs/") && call.EndsWith("/:send") && method == "POST")
            {
                if (!bearer)
                {
                    context.Response.StatusCode = 401;
                    return;
                }

                string hub = Folder(call.Substring(9, call.Length - 15));
                lock (sync)
                {
                    foreach (string connection in Directory.Exists(hub) ? Directory.GetDirectories(hub) : new string[0])
                        File.WriteAllText(Path.Combine(connection, DateTime.UtcNow.Ticks.ToString("D20") + "-" + Guid.NewGuid().ToString("N")), body);
                    Monitor.PulseAll(sync);
                }

                context.Response.StatusCode = 202;
            }
            else if (call.StartsWith("client/hubs/"))
            {
                lock (sync)
                {
                    string tokens = Path.Combine(root, "tokens");
                    if (!File.Exists(tokens) || !File.ReadAllLines(tokens).Contains(request.QueryString["access_token"] ?? string.Empty))
                    {
                        context.Response.StatusCode = 401;
                        return;
                    }
                }

                Client(context, Folder(call.Substring(12)), method);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private void Client(HttpListenerContext context, string hub, string method)
        {
            if (method == "POST")
            {
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.Combine(hub, id));
                Http.Write(context, new JObject { ["connectionId"] = id });
                return;
            }

            string connection = Path.Combine(hub, Path.GetFileName(context.Request.QueryString["connectionId"] ?? string.Empty));
            if (!Directory.Exists(connection) || connection == hub)
            {
                context.Response.StatusCode = 404;
                return;
            }

            if (method == "DELETE")
            {
                lock (sync)
                {
                    Directory.Delete(connection, true);
                    Monitor.PulseAll(sync);
                }

                return;
            }

            var messages = new JArray();
            lock (sync)
            {
                DateTime until = DateTime.UtcNow.AddSeconds(20);
                while (Directory.Exists(connection) && Directory.GetFiles(connection).Length == 0 && DateTime.UtcNow < until)
                    Monitor.Wait(sync, Math.Max(1, (int)(until - DateTime.UtcNow).TotalMilliseconds));
                foreach (string file in Directory.Exists(connection) ? Directory.GetFiles(connection).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
                {
                    messages.Add(File.ReadAllText(file));
                    File.Delete(file);
                }
            }

            Http.Write(context, messages);
        }

        private string Folder(string hub)
        {
            return Path.Combine(root, "hubs", Path.GetFileName(Uri.UnescapeDataString(hub)));
        }
    }
}
