// Stands in for the Synergy public API v2 (active organisations, paged projects, a project's folder
// tree, folder documents, download and upload) under the prefix /synergy. An organisation is a folder
// of the service folder, a project a folder inside it, and below that folders and documents are plain
// folders and files. An organisation's slug is its name in lower case with other characters as "-".
// Numeric ids are handed out on first sight and kept in ".ids" (id, tab, path relative to the service
// folder). Requests need a non-empty "access-token" header (the product's stored sign-in), else 401.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class SynergyService
    {
        private const int DefaultPageSize = 10;
        private readonly object sync = new object();
        private readonly string root;
        private readonly string prefix;

        public SynergyService(string folder, string prefix)
        {
            this.root = folder;
            this.prefix = prefix;
            Directory.CreateDirectory(folder);
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (string.IsNullOrWhiteSpace(request.Headers["access-token"]))
            {
                context.Response.StatusCode = 401;
                return;
            }

            string path = request.Url.AbsolutePath.Substring(prefix.Length).TrimEnd('/');
            var query = request.QueryString;
            try
            {
                lock (sync)
                    Answer(context, request, path, query);
            }
            catch (FileNotFoundException)
            {
                context.Response.StatusCode = 404;
            }
        }

        private void Answer(HttpListenerContext context, HttpListenerRequest request, string path, NameValueCollection query)
        {
            if (request.HttpMethod == "GET" && path.Equals("/api/v2/profile/GetActiveOrganisations", StringComparison.OrdinalIgnoreCase))
            {
                Http.Write(context, new JArray(Children(root).Select(o => new JObject { ["slug"] = Slug(o), ["id"] = IdOf(o), ["name"] = Path.GetFileName(o) })));
                return;
            }

            Match m = Regex.Match(path, "^/api/v2/organisation/([^/]+)/(projects/Index|Documents/GetFolders|Documents/GetDocuments|Documents/Download|Documents/Upload)$", RegexOptions.IgnoreCase);
            string organisation = m.Success ? Children(root).FirstOrDefault(o => Slug(o) == m.Groups[1].Value) : null;
            if (organisation == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            switch (request.HttpMethod + " " + m.Groups[2].Value.ToLowerInvariant())
            {
                case "GET projects/index":
                    var projects = Children(organisation);
                    int page = Math.Max(0, int.Parse(query["page"] ?? "0"));
                    int size = int.Parse(query["pageSize"] ?? "-1");
                    size = size > 0 ? size : DefaultPageSize;
                    Http.Write(context, new JObject
                    {
                        ["items"] = new JArray(projects.Skip(page * size).Take(size).Select(p => new JObject { ["id"] = IdOf(p), ["name"] = Path.GetFileName(p) })),
                        ["currentPage"] = page,
                        ["pageSize"] = size,
                        ["hasNext"] = (page + 1) * size < projects.Count,
                    });
                    return;
                case "GET documents/getfolders":
                    Http.Write(context, new JObject { ["data"] = FolderTree(Project(organisation, query["projectId"])) });
                    return;
                case "GET documents/getdocuments":
                    string folder = Below(Project(organisation, query["projectId"]), query["folderId"], false);
                    int skip = int.Parse(query["$skip"] ?? "0"), top = int.Parse(query["$top"] ?? "100");
                    Http.Write(context, new JObject
                    {
                        ["data"] = new JArray(Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Skip(skip).Take(top).Select(f => new JObject
                        {
                            ["id"] = IdOf(f), ["name"] = Path.GetFileName(f), ["size"] = new FileInfo(f).Length, ["folderId"] = IdOf(folder),
                            ["lastUpdated"] = File.GetLastWriteTimeUtc(f).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                        })),
                    });
                    return;
                case "GET documents/download":
                    string file = Below(organisation, query["documentId"], true);
                    byte[] bytes = File.ReadAllBytes(file);
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    return;
                case "POST documents/upload":
                    string target = Below(Project(organisation, query["projectId"]), query["folderId"], false);
                    string saved = HuddleService.Save(request, target);
                    Http.Write(context, new JObject { ["id"] = IdOf(saved), ["name"] = Path.GetFileName(saved), ["folderId"] = IdOf(target) });
                    return;
            }

            context.Response.StatusCode = 404;
        }

        private static string Slug(string organisation) => Regex.Replace(Path.GetFileName(organisation).ToLowerInvariant(), "[^a-z0-9]", "-");

        private static List<string> Children(string folder) =>
            Directory.GetDirectories(folder).Where(d => !Path.GetFileName(d).StartsWith(".", StringComparison.Ordinal)).OrderBy(d => d, StringComparer.Ordinal).ToList();

        private JArray FolderTree(string folder) =>
            new JArray(Children(folder).Select(f => new JObject { ["id"] = IdOf(f), ["name"] = Path.GetFileName(f), ["children"] = FolderTree(f) }));

        private string Project(string organisation, string id)
        {
            string path = PathOf(id);
            if (!Directory.Exists(path) || Path.GetDirectoryName(path) != organisation)
                throw new FileNotFoundException("No project " + id);
            return path;
        }

        /// <summary>The folder or document with this id somewhere below the folder.</summary>
        private string Below(string folder, string id, bool document)
        {
            string path = PathOf(id);
            if (!path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !(document ? File.Exists(path) : Directory.Exists(path)))
                throw new FileNotFoundException("No item " + id);
            return path;
        }

        private string PathOf(string id)
        {
            string relative = null;
            if (long.TryParse(id, out long number))
                Ids().TryGetValue(number, out relative);
            if (relative == null)
                throw new FileNotFoundException("No item " + id);
            return Path.Combine(root, relative);
        }

        private Dictionary<long, string> Ids()
        {
            return Http.Ids(root);
        }

        private long IdOf(string path)
        {
            return Http.IdOf(root, path, 2000);
        }
    }
}
