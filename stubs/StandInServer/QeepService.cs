// Stands in for the Qeep project API: password sign-in (POST <prefix>/token), the user's projects,
// multipart upload of a file into a project and listing/downloading a project's files. Projects and
// files are JSON records below the service's folder, a file's content beside its record. Every call
// but /token needs one of the tokens /token handed out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static StandInServer.Http;

namespace StandInServer
{
    public class QeepService
    {
        private readonly string root;
        private readonly string prefix;
        private readonly object sync = new object();

        public QeepService(string root, string prefix)
        {
            this.root = root;
            this.prefix = prefix;
            Directory.CreateDirectory(Path.Combine(root, "projects"));
            Directory.CreateDirectory(Path.Combine(root, "files"));
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string[] call = request.Url.AbsolutePath.Substring(prefix.Length).ToLowerInvariant().Trim('/').Split('/');
            string route = request.HttpMethod + " " + call[0] + (call.Length > 1 ? "/{id}" : string.Empty) + (call.Length > 2 ? "/" + call[2] : string.Empty);
            string id = call.Length > 1 ? call[1] : null;
            string tokens = Path.Combine(root, ".tokens");

            lock (sync)
            {
                if (route == "POST token")
                {
                    var form = ReadForm(request);
                    if (form.TryGetValue("grant_type", out string grant) && grant == "password" && !string.IsNullOrEmpty(Value(form, "username")) && !string.IsNullOrEmpty(Value(form, "password")))
                    {
                        string token = Guid.NewGuid().ToString("N");
                        File.AppendAllText(tokens, token + "\n");
                        Write(context, new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600 });
                    }
                    else
                    {
                        context.Response.StatusCode = 400;
                    }

                    return;
                }

                string authorization = request.Headers["Authorization"] ?? string.Empty;
                if (!authorization.StartsWith("Bearer ") || !File.Exists(tokens) || !File.ReadAllLines(tokens).Contains(authorization.Substring(7)))
                {
                    context.Response.StatusCode = 401;
                    return;
                }

                if (id != null && (!id.All(char.IsDigit) || !File.Exists(Path.Combine(root, call[0] == "files" ? "files" : "projects", id + ".json"))))
                {
                    context.Response.StatusCode = 404;
                    return;
                }

                switch (route)
                {
                    case "GET projects":
                        Write(context, new JArray(Records("projects")));
                        return;
                    case "POST projects":
                    {
                        // Creates a project, as it is set up in Qeep itself.
                        var form = ReadForm(request);
                        var project = new JObject { ["id"] = long.Parse(NextId("projects")), ["code"] = Value(form, "code"), ["name"] = Value(form, "name") };
                        File.WriteAllText(Path.Combine(root, "projects", project["id"] + ".json"), project.ToString());
                        Write(context, project);
                        return;
                    }
                    case "GET projects/{id}/files":
                        Write(context, new JArray(Records("files").Where(f => (string)f["projectId"] == id).Select(f => Describe(request, f))));
                        return;
                    case "POST uploadfile/{id}":
                        Upload(context, id);
                        return;
                    case "GET files/{id}":
                        Write(context, Describe(request, JObject.Parse(File.ReadAllText(Path.Combine(root, "files", id + ".json")))));
                        return;
                    case "GET files/{id}/content":
                    {
                        byte[] content = File.ReadAllBytes(Path.Combine(root, "files", id + ".bin"));
                        context.Response.ContentType = "application/octet-stream";
                        context.Response.OutputStream.Write(content, 0, content.Length);
                        return;
                    }
                    default:
                        context.Response.StatusCode = 404;
                        return;
                }
            }
        }

        /// <summary>Stores the "file" part of a multipart/form-data body; lines may end in CRLF or LF.</summary>
        private void Upload(HttpListenerContext context, string projectId)
        {
            var boundary = Regex.Match(context.Request.ContentType ?? string.Empty, "boundary=(.+)$");
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            string text = Encoding.GetEncoding(28591).GetString(body.ToArray());
            string delimiter = "--" + boundary.Groups[1].Value;
            int start = text.IndexOf(delimiter, StringComparison.Ordinal);
            int end = text.IndexOf(delimiter + "--", StringComparison.Ordinal);
            var part = boundary.Success && start >= 0 && end > start ? Regex.Match(text.Substring(start, end - start), "^[^\n]*\n(?<head>(?:[^\n]+\n)*?)\r?\n(?<data>.*?)\r?\n\\z", RegexOptions.Singleline) : Match.Empty;
            var name = Regex.Match(part.Groups["head"].Value, "name=\"file\"; filename=\"([^\"]+)\"");
            if (!part.Success || !name.Success)
            {
                context.Response.StatusCode = 400;
                return;
            }

            string fileId = NextId("files");
            byte[] content = Encoding.GetEncoding(28591).GetBytes(part.Groups["data"].Value);
            File.WriteAllBytes(Path.Combine(root, "files", fileId + ".bin"), content);
            var file = new JObject
            {
                ["id"] = long.Parse(fileId),
                ["projectId"] = projectId,
                ["name"] = Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(name.Groups[1].Value)),
                ["size"] = content.Length,
                ["modified"] = DateTime.UtcNow,
            };
            File.WriteAllText(Path.Combine(root, "files", fileId + ".json"), file.ToString());
        }

        private JObject Describe(HttpListenerRequest request, JObject file)
        {
            var described = (JObject)file.DeepClone();
            described["downloadUrl"] = request.Url.GetLeftPart(UriPartial.Authority) + prefix + "/files/" + file["id"] + "/content";
            return described;
        }

        private IEnumerable<JObject> Records(string kind)
        {
            return Directory.GetFiles(Path.Combine(root, kind), "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).OrderBy(r => (long)r["id"]);
        }

        private string NextId(string kind)
        {
            var ids = Directory.GetFiles(Path.Combine(root, kind), "*.json").Select(f => long.Parse(Path.GetFileNameWithoutExtension(f)));
            return ((ids.Any() ? ids.Max() : 0) + 1).ToString();
        }
    }
}
