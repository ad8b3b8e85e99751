// Stands in for the Procore REST API v1.0 (companies, projects, document folders and files, direct
// uploads) under the prefix /procore. The service folder is the document tree: a company is a folder,
// a project a folder inside it, and below that folders and files are plain folders and files. Ids are
// handed out on first sight and kept in ".ids" (id, tab, path); pending uploads live in ".uploads".
// API calls need an "Authorization: Bearer" header with a token, else 401; the upload storage URL and
// the file version URLs are signed links and take no token, as Procore's storage does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class ProcoreService
    {
        private const string Duplicate = "{\"errors\":{\"name\":[\"has already been taken\"]}}";
        private readonly object sync = new object();
        private readonly Dictionary<string, long> ids = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<long, string> paths = new Dictionary<long, string>();
        private readonly string root;
        private readonly string prefix;

        public ProcoreService(string folder, string prefix)
        {
            this.root = folder;
            this.prefix = prefix;
            Directory.CreateDirectory(Path.Combine(folder, ".uploads"));
            string idFile = Path.Combine(folder, ".ids");
            if (File.Exists(idFile))
            {
                foreach (string line in File.ReadAllLines(idFile))
                {
                    string[] parts = line.Split('\t');
                    ids[parts[1]] = long.Parse(parts[0]);
                    paths[long.Parse(parts[0])] = parts[1];
                }
            }
        }

        private sealed class Failure : Exception
        {
            public Failure(int status, string body) : base(body) { Status = status; }

            public int Status { get; }
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Substring(prefix.Length).TrimEnd('/');
            string authority = request.Url.GetLeftPart(UriPartial.Authority) + prefix;
            var query = request.Url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => Uri.UnescapeDataString(p[0])).ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First().Length > 1 ? g.First()[1] : string.Empty));
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            try
            {
                lock (sync)
                {
                    Match m;
                    if ((m = Regex.Match(path, "^/storage/uploads/([0-9a-f]+)$")).Success && request.HttpMethod == "POST")
                    {
                        var form = Multipart(request.ContentType, body);
                        if (!form.TryGetValue("key", out byte[] key) || Encoding.UTF8.GetString(key) != "uploads/" + m.Groups[1].Value || !form.ContainsKey("file"))
                            throw new Failure(403, "{\"errors\":\"signature does not match\"}");
                        string pending = Path.Combine(root, ".uploads", m.Groups[1].Value);
                        if (!File.Exists(pending + ".name"))
                            throw new Failure(404, "{\"errors\":\"no such upload\"}");
                        File.WriteAllBytes(pending, form["file"]);
                        context.Response.StatusCode = 204;
                        return;
                    }

                    if ((m = Regex.Match(path, "^/storage/files/([0-9]+)$")).Success && request.HttpMethod == "GET")
                    {
                        byte[] data = File.ReadAllBytes(Full(FilePath(m.Groups[1].Value)));
                        context.Response.ContentType = "application/octet-stream";
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        return;
                    }

                    string authorization = request.Headers["Authorization"] ?? string.Empty;
                    if (!authorization.StartsWith("Bearer ", StringComparison.Ordinal) || authorization.Trim().Length <= "Bearer".Length)
                        throw new Failure(401, "{\"errors\":\"The access token is invalid\"}");

                    Write(context, 200, Api(request.HttpMethod, path, query, request.ContentType, body, authority));
                }
            }
            catch (Failure failure)
            {
                context.Response.StatusCode = failure.Status;
                byte[] data = Encoding.UTF8.GetBytes(failure.Message);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
        }

        private JToken Api(string method, string path, Dictionary<string, string> query, string contentType, byte[] body, string authority)
        {
            Match m;
            if (method == "GET" && path == "/companies")
                return new JArray(Children(string.Empty).Select(c => new JObject { ["id"] = Id(c), ["name"] = Name(c), ["is_active"] = true }));

            if (method == "GET" && path == "/projects")
            {
                string company = Lookup(Query(query, "company_id"), 1, 1);
                return new JArray(Children(company).Select(p => new JObject { ["id"] = Id(p), ["name"] = Name(p), ["display_name"] = Name(p), ["company"] = new JObject { ["id"] = Id(company), ["name"] = Name(company) } }));
            }

            if ((m = Regex.Match(path, "^/projects/([0-9]+)/uploads$")).Success && method == "POST")
            {
                Lookup(m.Groups[1].Value, 2, 2);
                string uuid = Guid.NewGuid().ToString("N");
                File.WriteAllText(Path.Combine(root, ".uploads", uuid + ".name"), (string)JObject.Parse(Encoding.UTF8.GetString(body))["response_filename"]);
                return new JObject { ["uuid"] = uuid, ["url"] = authority + "/storage/uploads/" + uuid, ["fields"] = new JObject { ["key"] = "uploads/" + uuid, ["Content-Type"] = "application/octet-stream" } };
            }

            string project = Lookup(Query(query, "project_id"), 2, 2);
            if ((m = Regex.Match(path, "^/folders(?:/([0-9]*))?$")).Success && method == "GET")
            {
                string folder = Folder(project, m.Groups[1].Value);
                return FolderJson(folder, authority, Query(query, "exclude_files") != "true", Query(query, "exclude_folders") != "true");
            }

            if (Regex.IsMatch(path, "^/files$") && method == "POST")
            {
                string folder, name;
                byte[] data;
                if ((contentType ?? string.Empty).StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                {
                    var form = Multipart(contentType, body);
                    folder = Folder(project, Encoding.UTF8.GetString(form["file[parent_id]"]));
                    name = Encoding.UTF8.GetString(form["file[name]"]);
                    data = form["file[data]"];
                }
                else
                {
                    JObject file = (JObject)JObject.Parse(Encoding.UTF8.GetString(body))["file"];
                    folder = Folder(project, (string)file["parent_id"]);
                    name = (string)file["name"];
                    data = TakeUpload((string)file["direct_upload_key"]);
                }

                string target = folder + "/" + name;
                if (File.Exists(Full(target)))
                    throw new Failure(422, Duplicate);
                File.WriteAllBytes(Full(target), data);
                return FileJson(target, authority);
            }

            if ((m = Regex.Match(path, "^/files/([0-9]+)$")).Success)
            {
                string file = Inside(project, FilePath(m.Groups[1].Value));
                if (method == "GET")
                    return FileJson(file, authority);
                if (method == "DELETE")
                {
                    File.Delete(Full(file));
                    return new JObject();
                }

                if (method == "PATCH")
                {
                    JObject change = (JObject)JObject.Parse(Encoding.UTF8.GetString(body))["file"];
                    if (change["direct_upload_key"] != null)
                        File.WriteAllBytes(Full(file), TakeUpload((string)change["direct_upload_key"]));
                    return FileJson(file, authority);
                }
            }

            throw new Failure(404, "{\"errors\":\"Not Found\"}");
        }

        private JObject FolderJson(string folder, string authority, bool files, bool folders)
        {
            var json = new JObject { ["id"] = Id(folder), ["name"] = Name(folder), ["name_with_path"] = WithPath(folder), ["is_root"] = folder.Count(c => c == '/') == 1 };
            if (folders)
                json["folders"] = new JArray(Children(folder).Select(f => new JObject { ["id"] = Id(f), ["name"] = Name(f), ["name_with_path"] = WithPath(f), ["parent_id"] = Id(folder), ["has_children_folders"] = Children(f).Any() }));
            if (files)
                json["files"] = new JArray(Directory.GetFiles(Full(folder)).OrderBy(f => f, StringComparer.Ordinal).Select(f => FileJson(folder + "/" + Path.GetFileName(f), authority)));
            return json;
        }

        private JObject FileJson(string file, string authority)
        {
            var info = new FileInfo(Full(file));
            long id = Id(file);
            return new JObject
            {
                ["id"] = id, ["name"] = info.Name, ["name_with_path"] = WithPath(file), ["size"] = info.Length,
                ["updated_at"] = info.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["file_versions"] = new JArray(new JObject { ["id"] = id, ["size"] = info.Length, ["url"] = authority + "/storage/files/" + id }),
            };
        }

        private byte[] TakeUpload(string uuid)
        {
            string pending = Path.Combine(root, ".uploads", Path.GetFileName(uuid ?? string.Empty));
            if (string.IsNullOrEmpty(uuid) || !File.Exists(pending))
                throw new Failure(422, "{\"errors\":{\"direct_upload_key\":[\"is invalid\"]}}");
            byte[] data = File.ReadAllBytes(pending);
            File.Delete(pending);
            File.Delete(pending + ".name");
            return data;
        }

        /// <summary>The name below the company: the project and the folders, as Procore's name_with_path.</summary>
        private static string WithPath(string path) => path.Substring(path.IndexOf('/') + 1);

        private static string Name(string path) => path.Substring(path.LastIndexOf('/') + 1);

        private string Full(string path) => Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));

        private IEnumerable<string> Children(string folder) =>
            Directory.GetDirectories(Full(folder)).Select(Path.GetFileName).Where(n => !n.StartsWith(".", StringComparison.Ordinal))
                .OrderBy(n => n, StringComparer.Ordinal).Select(n => folder.Length == 0 ? n : folder + "/" + n).ToList();

        private string Folder(string project, string id) => string.IsNullOrEmpty(id) ? project : Inside(project, Lookup(id, 2, int.MaxValue));

        private static string Inside(string project, string path)
        {
            if (!path.Equals(project, StringComparison.OrdinalIgnoreCase) && !path.StartsWith(project + "/", StringComparison.OrdinalIgnoreCase))
                throw new Failure(404, "{\"errors\":\"Not Found\"}");
            return path;
        }

        private static string Query(Dictionary<string, string> query, string name) => query.TryGetValue(name, out string value) ? value : null;

        /// <summary>A folder whose depth lies in the range (1 company, 2 project and its root folder, more a document folder).</summary>
        private string Lookup(string id, int min, int max)
        {
            if (id == null || !long.TryParse(id, out long number) || !paths.TryGetValue(number, out string path) || !Directory.Exists(Full(path)))
                throw new Failure(404, "{\"errors\":\"Not Found\"}");
            int level = path.Count(c => c == '/') + 1;
            if (level < min || level > max)
                throw new Failure(404, "{\"errors\":\"Not Found\"}");
            return path;
        }

        private string FilePath(string id)
        {
            if (!long.TryParse(id, out long number) || !paths.TryGetValue(number, out string path) || !File.Exists(Full(path)))
                throw new Failure(404, "{\"errors\":\"Not Found\"}");
            return path;
        }

        private long Id(string path)
        {
            if (!ids.TryGetValue(path, out long id))
            {
                id = 1000 + ids.Count;
                ids[path] = id;
                paths[id] = path;
                File.AppendAllText(Path.Combine(root, ".ids"), id + "\t" + path + "\n");
            }

            return id;
        }

        /// <summary>The parts of a multipart/form-data body by field name.</summary>
        private static Dictionary<string, byte[]> Multipart(string contentType, byte[] body)
        {
            var parts = new Dictionary<string, byte[]>();
            string boundary = "--" + Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)").Groups[1].Value;
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
            {
                int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (head < 0)
                    continue;
                Match name = Regex.Match(part.Substring(0, head), "name=\"?([^\";\r\n]+)", RegexOptions.IgnoreCase);
                string content = part.Substring(head + 4);
                if (content.EndsWith("\r\n", StringComparison.Ordinal))
                    content = content.Substring(0, content.Length - 2);
                parts[name.Groups[1].Value] = Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            }

            return parts;
        }

        private static void Write(HttpListenerContext context, int status, JToken json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
