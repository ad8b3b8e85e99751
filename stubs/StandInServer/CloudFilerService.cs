// Stands in for the ValvaRo cloud filing service under the prefix /cloud: "validateuser" hands a signed-in
// user (any non-empty Graph token) this service's address as the API base, "api/locations/t1231" lists the
// filing locations kept in "locations.json" of the service folder (a JSON array), "api/file" files mail
// items into a folder of a SharePoint site's library of the Graph stand-in: a message of a Graph stand-in
// mailbox ("emailProtocol" "graph") or an item of the EWS stand-in ("ews"), and "api/createmetadatacolumns"
// gives a library ("siteId", "listId") of the Graph stand-in the mail columns it lacks (201, or 200 when it
// has them all).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class CloudFilerService
    {
        private readonly string root;
        private readonly string prefix;
        private readonly GraphService graph;
        private readonly EwsService ews;

        /// <summary>The mail columns of a library, in the group "EmColumns": the column type, then the names.</summary>
        private static readonly string[][] MailColumns =
        {
            new[] { "text", "EmFrom", "EmFromSMTPAddress", "EmTo", "EmToSMTPAddress", "EmCC", "EmCCSMTPAddress", "EmSubject", "EmCanonicalSubject", "EmTitle", "EmLocation",
                "EmConversationID", "EmConversationIndex", "EmComment", "EmAttachmentNames", "EmBCC", "EmBCCSMTPAddress", "EmType", "EmCategory", "EmSensitivity", "EmID",
                "EmReceivedByName", "EmToAddress", "EmReplyRecipients", "EmCon", "EmFromName", "EmReplyRecipientNames", "EmSentOnBehalfOfName", "EmBody", "EmReceivedOnBehalfOfName" },
            new[] { "dateTime", "EmDateSent", "EmDateReceived", "EmDate" },
            new[] { "number", "EmAttachCount", "EmImportance" },
            new[] { "boolean", "EmEncrypted", "EmHasAttachments" },
        };

        public CloudFilerService(string folder, string prefix, GraphService graph, EwsService ews)
        {
            this.root = folder;
            this.prefix = prefix;
            this.graph = graph;
            this.ews = ews;
            Directory.CreateDirectory(folder);
        }

        public void Handle(HttpListenerContext context)
        {
            string call = context.Request.Url.AbsolutePath.Substring(prefix.Length).Trim('/');
            JObject request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                request = JObject.Parse(reader.ReadToEnd());
            if (context.Request.HttpMethod != "POST" || string.IsNullOrWhiteSpace((string)request["graphToken"]))
            {
                context.Response.StatusCode = 401;
                Http.Write(context, new JObject { ["error"] = "The user could not be validated." });
                return;
            }

            switch (call)
            {
                case "validateuser":
                    Http.Write(context, new JObject { ["apibase"] = context.Request.Url.GetLeftPart(UriPartial.Authority) + prefix + "/" });
                    break;
                case "api/locations/t1231":
                    string file = Path.Combine(root, "locations.json");
                    Http.Write(context, new JObject { ["locations"] = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray() });
                    break;
                case "api/file":
                    FileItems(context, request);
                    break;
                case "api/createmetadatacolumns":
                    context.Response.StatusCode = graph.AddColumns((string)request["siteId"], (string)request["listId"],
                        MailColumns.SelectMany(type => type.Skip(1).Select(name => new JObject { ["name"] = name, ["columnGroup"] = "EmColumns", [type[0]] = new JObject() })));
                    Http.Write(context, new JObject());
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        private void FileItems(HttpListenerContext context, JObject request)
        {
            var total = Stopwatch.StartNew();
            var profiling = new JArray();
            foreach (string itemId in request["itemIds"].Values<string>())
            {
                var step = Stopwatch.StartNew();
                byte[] content = (string)request["emailProtocol"] == "ews" ? ews.ItemContent(itemId) : graph.MessageContent((string)request["mailboxSmtpAddress"], itemId);
                double downloading = step.Elapsed.TotalSeconds;
                if (content == null)
                {
                    context.Response.StatusCode = 500;
                    Http.Write(context, new JObject { ["Class"] = "Filing", ["Format"] = "eml", ["ErrorList"] = new JArray(new JObject { ["Type"] = "ErrorItemNotFound", ["Context"] = itemId }) });
                    return;
                }

                string subject = Encoding.UTF8.GetString(content).Split('\n').Select(l => l.TrimEnd('\r')).TakeWhile(l => l.Length > 0)
                    .Where(l => l.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(8).Trim()).FirstOrDefault();
                string name = new string((string.IsNullOrWhiteSpace(subject) ? "Untitled" : subject).Select(c => "\"*:<>?/\\|".IndexOf(c) >= 0 ? '_' : c).ToArray()) + " " + itemId.GetHashCode().ToString("x8") + ".eml";
                string library = ((string)request["locationLibraryUrn"]).TrimEnd('/').Split('/').Last();
                string folder = Uri.UnescapeDataString((string)request["locationFolder"] ?? string.Empty).Trim('/');
                step.Restart();
                graph.FileToSite((string)request["locationSite"], library, folder.Length == 0 ? name : folder + "/" + name, content);
                profiling.Add(new JObject
                {
                    ["ProfilingTimes"] = new JObject
                    {
                        ["Filename"] = name,
                        ["ConnectingTime"] = 0,
                        ["GettingPropertiesTime"] = 0,
                        ["DownloadingTime"] = downloading,
                        ["UploadingTime"] = step.Elapsed.TotalSeconds,
                        ["TotalTime"] = total.Elapsed.TotalSeconds,
                    },
                });
            }

            Http.Write(context, new JObject { ["ProfilingList"] = profiling });
        }
    }
}
