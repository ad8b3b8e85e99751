// Stands in for the Huddle API (files search, workspaces, document libraries, folders, document
// upload and download) under the prefix /huddle. A workspace is a folder of the service folder,
// Huddle folders are the folders below it and documents the files in them. Numeric ids are handed out
// on first sight and kept in ".ids" (id, tab, path relative to the service folder). Requests need a
// bearer token (the product's stored sign-in), else 401.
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
    public class HuddleService
    {
        private readonly object sync = new object();
        private readonly string root;
        private readonly string prefix;

        public HuddleService(string folder, string prefix)
        {
            this.root = folder;
            this.prefix = prefix;
            Directory.CreateDirectory(folder);
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || authorization.Substring(7).Trim().Length == 0)
            {
                context.Response.StatusCode = 401;
                return;
            }

            string api = request.Url.GetLeftPart(UriPartial.Authority) + prefix;
            string[] parts = request.Url.AbsolutePath.Substring(prefix.Length).Trim('/').Split('/');
            string route = string.Join("/", parts.Select(p => long.TryParse(p, out _) ? "{id}" : p));
            long id = parts.Where(p => long.TryParse(p, out _)).Select(long.Parse).FirstOrDefault();
            try
            {
                lock (sync)
                {
                    switch (request.HttpMethod + " " + route)
                    {
                        case "GET files/search/folders":
                            string query = request.QueryString["query"] ?? string.Empty;
                            var results = new JArray(Directory.GetDirectories(root, "*", SearchOption.AllDirectories)
                                .Where(d => Path.GetDirectoryName(d) != root && Path.GetFileName(d).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                                .Select(d => new JObject { ["folder"] = Folder(api, d) }));
                            Write(context, new JObject { ["results"] = results });
                            return;
                        case "GET workspaces/{id}":
                            string workspace = PathOf(id);
                            Write(context, new JObject
                            {
                                ["title"] = Path.GetFileName(workspace),
                                ["links"] = new JArray(Link("self", api + "/workspaces/" + id), Link("documentLibrary", api + "/files/workspaces/" + id + "/library")),
                            });
                            return;
                        case "GET files/workspaces/{id}/library":
                            Write(context, new JObject { ["folders"] = new JArray(Directory.GetDirectories(PathOf(id)).OrderBy(d => d).Select(d => Folder(api, d))) });
                            return;
                        case "GET files/folders/{id}":
                            string folder = PathOf(id);
                            var result = Folder(api, folder);
                            result["documents"] = new JArray(Directory.GetFiles(folder).OrderBy(f => f).Select(f => Document(api, f)));
                            Write(context, result);
                            return;
                        case "POST files/folders/{id}":
                            string saved = Save(request, PathOf(id));
                            context.Response.StatusCode = 201;
                            Write(context, Document(api, saved));
                            return;
                        case "GET files/documents/{id}":
                            Write(context, Document(api, PathOf(id)));
                            return;
                        case "GET files/documents/{id}/content":
                            byte[] bytes = File.ReadAllBytes(PathOf(id));
                            context.Response.ContentType = "application/octet-stream";
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            return;
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }

            context.Response.StatusCode = 404;
        }

        private static void Write(HttpListenerContext context, JObject json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static JObject Link(string rel, string href) => new JObject { ["rel"] = rel, ["href"] = href };

        private JObject Folder(string api, string folder)
        {
            string workspace = folder;
            while (Path.GetDirectoryName(workspace) != root)
            {
                workspace = Path.GetDirectoryName(workspace);
            }

            long id = IdOf(folder), workspaceId = IdOf(workspace);
            return new JObject
            {
                ["title"] = Path.GetFileName(folder),
                ["links"] = new JArray(Link("self", api + "/files/folders/" + id), Link("alternate", api + "/workspace/" + workspaceId + "/files/#/folder/" + id + "/list")),
                ["workspace"] = new JObject
                {
                    ["title"] = Path.GetFileName(workspace),
                    ["links"] = new JArray(Link("self", api + "/workspaces/" + workspaceId)),
                },
            };
        }

        private JObject Document(string api, string file)
        {
            long id = IdOf(file);
            return new JObject
            {
                ["title"] = Path.GetFileNameWithoutExtension(file),
                ["extension"] = Path.GetExtension(file).TrimStart('.'),
                ["size"] = new FileInfo(file).Length,
                ["updated"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["links"] = new JArray(Link("self", api + "/files/documents/" + id), Link("content", api + "/files/documents/" + id + "/content"), Link("parent", api + "/files/folders/" + IdOf(Path.GetDirectoryName(file)))),
            };
        }

        /// <summary>Stores the "file" part of a multipart/form-data body in the folder; returns its path.</summary>
        internal static string Save(HttpListenerRequest request, string folder)
        {
            string boundary = "--" + Regex.Match(request.ContentType ?? string.Empty, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            string body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = Encoding.GetEncoding(28591).GetString(buffer.ToArray());
            }

            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var name = Regex.Match(headersEnd < 0 ? string.Empty : part.Substring(0, headersEnd), "filename=\"?([^\";\r\n]+)\"?");
                if (name.Success && Regex.IsMatch(part.Substring(0, headersEnd), "name=\"?file\"?[;\r]"))
                {
                    string fileName = Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(name.Groups[1].Value));
                    string target = Path.Combine(folder, Path.GetFileName(fileName));
                    string content = part.Substring(headersEnd + 4);
                    File.WriteAllBytes(target, Encoding.GetEncoding(28591).GetBytes(content.Substring(0, content.Length - 2)));
                    return target;
                }
            }

            throw new InvalidDataException("No file part");
        }

        private Dictionary<long, string> Ids()
        {
            return Http.Ids(root);
        }

        private long IdOf(string path)
        {
            return Http.IdOf(root, path, 1000);
        }

        private string PathOf(long id)
        {
            Ids().TryGetValue(id, out string relative);
            string path = relative == null ? null : Path.Combine(root, relative);
            if (path == null || !(File.Exists(path) || Directory.Exists(path)))
            {
                throw new FileNotFoundException("No item " + id);
            }

            return path;
        }
    }
}
