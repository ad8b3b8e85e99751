// Stands in for the Quatator document cabinet API (cabinet.public/instances/1). Folders, their filing
// intents and the documents filed into them live as JSON files below the service's folder; a
// document's content is kept beside its record. POST <prefix>/token signs in with a user name and
// password and every other call needs one of the tokens it handed out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using static StandInServer.Http;

namespace StandInServer
{
    public class QuatatorService
    {
        private readonly string root;
        private readonly string prefix;
        private readonly object sync = new object();

        public QuatatorService(string root, string prefix)
        {
            this.root = root;
            this.prefix = prefix;
            Directory.CreateDirectory(Path.Combine(root, "folders"));
            Directory.CreateDirectory(Path.Combine(root, "documents"));
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string[] parts = request.Url.AbsolutePath.Substring(prefix.Length).ToLowerInvariant().Trim('/').Split('/');
            string method = request.HttpMethod;

            if (method == "POST" && parts.Length == 1 && parts[0] == "token")
            {
                var form = ReadForm(request);
                if (string.IsNullOrEmpty(Value(form, "username")) || string.IsNullOrEmpty(Value(form, "password")))
                {
                    context.Response.StatusCode = 400;
                    return;
                }

                string token = Guid.NewGuid().ToString("N");
                lock (sync)
                    File.AppendAllText(Path.Combine(root, ".tokens"), token + "\n");
                Write(context, new JObject { ["access_token"] = token, ["expires_in"] = 3600 });
                return;
            }

            string presented = (request.Headers["Authorization"] ?? string.Empty).StartsWith("Bearer ") ? request.Headers["Authorization"].Substring(7) : null;
            string tokens = Path.Combine(root, ".tokens");
            if (presented == null || !File.Exists(tokens) || !File.ReadAllLines(tokens).Contains(presented))
            {
                context.Response.StatusCode = 401;
                return;
            }

            if (parts.Length < 4 || parts[0] != "cabinet.public" || parts[1] != "instances" || parts[2] != "1")
            {
                context.Response.StatusCode = 404;
                return;
            }

            lock (sync)
            {
                try
                {
                    Route(context, method, parts.Skip(3).ToArray());
                }
                catch (Failure failure)
                {
                    context.Response.StatusCode = failure.Status;
                }
            }
        }

        private void Route(HttpListenerContext context, string method, string[] call)
        {
            string route = method + " " + call[0] + (call.Length > 2 ? "/{id}/" + string.Join("/", call.Skip(2).Take(1)) : call.Length == 2 ? (call[1] == "creationdetails" ? "/creationdetails" : "/{id}") : string.Empty);
            string id = call.Length > 1 ? call[1] : null;

            switch (route)
            {
                case "GET folders":
                    Write(context, new JArray(Records("folders").Select(f => new JObject { ["FolderId"] = f["FolderId"], ["Name"] = f["Name"], ["Path"] = f["Path"] })));
                    return;
                case "POST folders":
                {
                    // Creates a folder with one filing intent (and its template), as an administrator sets it up.
                    var form = ReadForm(context.Request);
                    string path = Value(form, "Path").Trim('\\');
                    string folderId = NextId("folders");
                    var folder = new JObject
                    {
                        ["FolderId"] = folderId,
                        ["Name"] = path.Split('\\').Last(),
                        ["Path"] = path,
                        ["Intents"] = new JArray(new JObject { ["IntentId"] = folderId + "1", ["Name"] = Value(form, "Intent"), ["TemplateId"] = folderId + "2" }),
                    };
                    Save("folders", folderId, folder);
                    Write(context, folder);
                    return;
                }
                case "GET folders/{id}/intents":
                    Write(context, (JArray)Load("folders", id)["Intents"]);
                    return;
                case "GET folders/{id}/documents":
                    Load("folders", id);
                    Write(context, new JArray(Records("documents").Where(d => (string)d["FolderId"] == id && d["Size"] != null)
                        .Select(d => new JObject { ["DocId"] = d["DocId"], ["Filename"] = d["Filename"], ["Size"] = d["Size"], ["Modified"] = d["Modified"] })));
                    return;
                case "POST documents/creationdetails":
                {
                    var form = ReadForm(context.Request);
                    var folder = Load("folders", Value(form, "FolderId"));
                    var intent = folder["Intents"].FirstOrDefault(i => (string)i["IntentId"] == Value(form, "IntentId") && (string)i["TemplateId"] == Value(form, "TemplateId"));
                    if (intent == null)
                        throw new Failure(400);
                    Write(context, new JObject
                    {
                        ["FolderId"] = folder["FolderId"],
                        ["IntentId"] = intent["IntentId"],
                        ["TemplateId"] = intent["TemplateId"],
                        ["Filename"] = intent["Name"] + "-" + NextId("documents"),
                        ["SourceFilename"] = string.Empty,
                        ["MinorSequence"] = "0",
                        ["PublishedFilename"] = string.Empty,
                    });
                    return;
                }
                case "PUT documents":
                {
                    var form = ReadForm(context.Request);
                    Load("folders", Value(form, "FolderId"));
                    if (string.IsNullOrEmpty(Value(form, "Filename")))
                        throw new Failure(400);
                    string docId = NextId("documents");
                    var document = new JObject { ["DocId"] = docId, ["Keywords"] = new JObject(), ["CheckedOut"] = false };
                    foreach (var pair in form)
                        document[pair.Key] = pair.Value;
                    Save("documents", docId, document);
                    Write(context, new JObject { ["DocId"] = docId });
                    return;
                }
                case "GET documents/{id}":
                {
                    var document = Load("documents", id);
                    document.Remove("CheckedOut");
                    Write(context, document);
                    return;
                }
                case "GET documents/{id}/file":
                {
                    Load("documents", id);
                    byte[] content = File.ReadAllBytes(Path.Combine(root, "documents", id + ".bin"));
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(content, 0, content.Length);
                    return;
                }
                case "DELETE documents/{id}":
                    Load("documents", id);
                    File.Delete(Path.Combine(root, "documents", id + ".json"));
                    File.Delete(Path.Combine(root, "documents", id + ".bin"));
                    return;
                case "POST documents/{id}/checkout":
                {
                    var document = Load("documents", id);
                    if ((bool)document["CheckedOut"])
                        throw new Failure(409);
                    document["CheckedOut"] = true;
                    Save("documents", id, document);
                    return;
                }
                case "POST documents/{id}/checkin":
                {
                    var document = Load("documents", id);
                    if (!(bool)document["CheckedOut"])
                        throw new Failure(409);
                    var content = new MemoryStream();
                    context.Request.InputStream.CopyTo(content);
                    File.WriteAllBytes(Path.Combine(root, "documents", id + ".bin"), content.ToArray());
                    document["CheckedOut"] = false;
                    document["Size"] = content.Length;
                    document["Modified"] = DateTime.UtcNow;
                    Save("documents", id, document);
                    return;
                }
                case "POST documents/{id}/keywords":
                {
                    var document = Load("documents", id);
                    string value = Value(ReadForm(context.Request), string.Empty);
                    if (call.Length != 4 || string.IsNullOrEmpty(value))
                        throw new Failure(400);
                    var keywords = (JObject)document["Keywords"];
                    if (keywords[call[3]] == null)
                        keywords[call[3]] = new JArray();
                    ((JArray)keywords[call[3]]).Add(value);
                    Save("documents", id, document);
                    return;
                }
                default:
                    context.Response.StatusCode = 404;
                    return;
            }
        }

        private sealed class Failure : Exception
        {
            public Failure(int status)
            {
                Status = status;
            }

            public int Status { get; }
        }

        private IEnumerable<JObject> Records(string kind)
        {
            return Directory.GetFiles(Path.Combine(root, kind), "*.json").Select(f => JObject.Parse(File.ReadAllText(f)));
        }

        private string NextId(string kind)
        {
            var ids = Directory.GetFiles(Path.Combine(root, kind), "*.json").Select(f => long.Parse(Path.GetFileNameWithoutExtension(f)));
            return ((ids.Any() ? ids.Max() : 0) + 1).ToString();
        }

        private JObject Load(string kind, string id)
        {
            string file = Path.Combine(root, kind, (id ?? string.Empty) + ".json");
            if (id == null || !id.All(char.IsDigit) || !File.Exists(file))
                throw new Failure(404);
            return JObject.Parse(File.ReadAllText(file));
        }

        private void Save(string kind, string id, JObject record)
        {
            File.WriteAllText(Path.Combine(root, kind, id + ".json"), record.ToString());
        }
    }
}
