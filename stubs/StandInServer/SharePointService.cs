// Stands in for SharePoint (REST "_api", the Copy/Lists/SiteData SOAP services, the idcrl sign-in
// and the library pages) under the prefix /sharepoint, which is the root web. Everything lives in
// the service folder: a web is a folder with ".web.json", a library a folder with ".list.json" (its
// columns and the metadata of its items), folders and files are plain folders and files. URLs are
// matched without regard to case, as SharePoint does. The tenant admin site is a second instance (under
// /sharepoint-admin) that makes and lists the site collections of the first below its "sites" folder.
// Sign-in: requests with no sign-in cookie or token stand for the Windows logon of this machine's
// user and are let in; a SPOIDCRL/FedAuth cookie or a bearer token must be one the idcrl endpoint
// issued (kept in ".signins"), else 401. Writes through _api need a form digest from contextinfo
// (or a bearer token), else 403.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class SharePointService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Sp = "http://schemas.microsoft.com/sharepoint/soap/";
        private readonly object sync = new object();
        private readonly HashSet<string> digests = new HashSet<string>();
        private readonly string root;
        private readonly string prefix;

        public SharePointService(string folder, string prefix)
        {
            this.root = folder;
            this.prefix = prefix;
            Directory.CreateDirectory(folder);
            if (!File.Exists(Path.Combine(folder, ".web.json")))
            {
                Save(Path.Combine(folder, ".web.json"), new JObject { ["Id"] = Guid.NewGuid().ToString(), ["Title"] = "Home" });
            }
        }

        private readonly SharePointService tenant;

        /// <summary>The tenant admin site: a web of its own whose tenant calls make and list the site collections of <paramref name="tenant"/>.</summary>
        public SharePointService(string folder, string prefix, SharePointService tenant)
            : this(folder, prefix)
        {
            this.tenant = tenant;
        }

        private sealed class Failure : Exception
        {
            public Failure(int status, string message) : base(message) { Status = status; }

            public int Status { get; }
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            string authority = request.Url.GetLeftPart(UriPartial.Authority);
            try
            {
                lock (sync)
                {
                    int vti = path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
                    int api = path.IndexOf("/_api/", StringComparison.OrdinalIgnoreCase);
                    if (vti >= 0 && path.EndsWith("/idcrl.svc/", StringComparison.OrdinalIgnoreCase))
                    {
                        SignIn(context);
                        return;
                    }

                    CheckSignIn(request);
                    if (vti >= 0)
                    {
                        SoapCall(context, WebOf(Resolve(path.Substring(0, vti))), path.Substring(vti + 10));
                    }
                    else if (api >= 0)
                    {
                        Api(context, authority, WebOf(Resolve(path.Substring(0, api))), path.Substring(api + 6) + Uri.UnescapeDataString(request.Url.Query));
                    }
                    else
                    {
                        Page(context, authority, path);
                    }
                }
            }
            catch (Failure failure)
            {
                context.Response.StatusCode = failure.Status;
                WriteJson(context, new JObject { ["error"] = new JObject { ["code"] = "-2130575338, Microsoft.SharePoint.SPException", ["message"] = new JObject { ["lang"] = "en-US", ["value"] = failure.Message } } });
            }
        }

        // ---- sign-in ----

        private void SignIn(HttpListenerContext context)
        {
            string header = context.Request.Headers["Authorization"] ?? string.Empty;
            string[] pair = header.StartsWith("BPOSIDCRL ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(10))).Split(new[] { ':' }, 2) : new string[0];
            if (pair.Length != 2 || pair[0].Length == 0 || pair[1].Length == 0)
            {
                context.Response.StatusCode = 401;
                return;
            }

            string cookie = Guid.NewGuid().ToString("N");
            File.AppendAllText(Path.Combine(root, ".signins"), cookie + "\n");
            context.Response.Headers.Add("Set-Cookie", "SPOIDCRL=" + cookie + "; path=/");
        }

        private void CheckSignIn(HttpListenerRequest request)
        {
            string presented = null;
            foreach (string cookie in (request.Headers["Cookie"] ?? string.Empty).Split(';'))
            {
                string[] pair = cookie.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && (pair[0] == "SPOIDCRL" || pair[0] == "FedAuth"))
                {
                    presented = pair[1];
                }
            }

            string authorization = request.Headers["Authorization"] ?? string.Empty;
            if (authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                presented = authorization.Substring(7).Trim();
            }

            string signins = Path.Combine(root, ".signins");
            if (presented != null && !(File.Exists(signins) && File.ReadAllLines(signins).Contains(presented)))
            {
                throw new Failure(401, "Access denied.");
            }
        }

        // ---- pages and plain file URLs ----

        private void Page(HttpListenerContext context, string authority, string path)
        {
            string target = Resolve(path);
            if (File.Exists(target))
            {
                Write(context, "application/octet-stream", File.ReadAllBytes(target));
                return;
            }

            string web = WebOf(target);
            string list = ListOf(target);
            if (Directory.Exists(target))
            {
                // Folder addresses open the library view of the folder, a web opens its contents page.
                string location = Uri.EscapeUriString(list == null ? Url(web) + "/_layouts/15/viewlsts.aspx" : Url(list) + "/Forms/AllItems.aspx");
                context.Response.Redirect(authority + location + (list == null || target == list ? string.Empty : "?RootFolder=" + Uri.EscapeDataString(Url(target)) + "&View=" + Load(list)["Id"]));
                return;
            }

            if (!path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) || (list == null && path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase) < 0))
            {
                throw new Failure(404, "File Not Found.");
            }

            var info = new JObject { ["webServerRelativeUrl"] = Url(web), ["webAbsoluteUrl"] = authority + Url(web), ["webTitle"] = Load(web)["Title"] };
            if (list != null)
            {
                info["listId"] = "{" + Load(list)["Id"] + "}";
                info["listUrl"] = Url(list);
                info["listTitle"] = Load(list)["Title"];
            }

            info["userId"] = 1;
            string script = info.ToString(Formatting.None).Replace("/", "\\u002f");
            Write(context, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<html><head><script type=\"text/javascript\">var _spPageContextInfo=" + script + ";</script></head><body></body></html>"));
        }

        // ---- REST ----

        private void Api(HttpListenerContext context, string authority, string web, string call)
        {
            var request = context.Request;
            string method = (request.Headers["X-HTTP-Method"] ?? request.HttpMethod).ToUpperInvariant();
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            if (call.StartsWith("contextinfo", StringComparison.OrdinalIgnoreCase))
            {
                string digest = "0x" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " -0000";
                digests.Add(digest);
                WriteJson(context, new JObject { ["d"] = new JObject { ["GetContextWebInformation"] = new JObject { ["__metadata"] = new JObject { ["type"] = "SP.ContextWebInformation" }, ["FormDigestTimeoutSeconds"] = 1800, ["FormDigestValue"] = digest, ["WebFullUrl"] = authority + Url(web) } } });
                return;
            }

            if (request.HttpMethod == "POST" && !(request.Headers["Authorization"] ?? string.Empty).StartsWith("Bearer ") && !digests.Contains(request.Headers["X-RequestDigest"] ?? string.Empty))
            {
                throw new Failure(403, "The security validation for this page is invalid and might be corrupted. Please use your web browser's Back button to try your operation again.");
            }

            string lower = call.ToLowerInvariant();
            Match match;
            if (lower.StartsWith("web/title"))
            {
                WriteJson(context, D(new JObject { ["Title"] = Load(web)["Title"] }));
            }
            else if (lower.StartsWith("web/webs/add") && method == "POST")
            {
                JObject parameters = (JObject)JObject.Parse(Encoding.UTF8.GetString(body))["parameters"];
                string folder = Path.Combine(web, (string)parameters["Url"]);
                if (File.Exists(Path.Combine(folder, ".web.json")))
                {
                    throw new Failure(400, "The Web site address \"" + Url(folder) + "\" is already in use.");
                }

                Directory.CreateDirectory(folder);
                Save(Path.Combine(folder, ".web.json"), new JObject { ["Id"] = Guid.NewGuid().ToString(), ["Title"] = parameters["Title"], ["WebTemplate"] = parameters["WebTemplate"] });
                WriteJson(context, D(new JObject { ["Title"] = parameters["Title"], ["ServerRelativeUrl"] = Url(folder), ["Url"] = authority + Url(folder) }));
            }
            else if (Regex.IsMatch(lower, @"^web/lists/?(\?|$)"))
            {
                if (method == "POST")
                {
                    string title = (string)JObject.Parse(Encoding.UTF8.GetString(body))["Title"];
                    string folder = Path.Combine(web, title);
                    Directory.CreateDirectory(folder);
                    Save(Path.Combine(folder, ".list.json"), new JObject { ["Id"] = Guid.NewGuid().ToString(), ["Title"] = title, ["NextId"] = 1, ["Fields"] = new JObject { ["Title"] = "Title" }, ["Items"] = new JObject() });
                    WriteJson(context, D(ListJson(authority, folder)));
                }
                else
                {
                    var lists = Directory.GetDirectories(web).Where(d => File.Exists(Path.Combine(d, ".list.json")));
                    WriteJson(context, Results(lists.Select(d => ListJson(authority, d))));
                }
            }
            else if ((match = Regex.Match(call, @"^web/(?:lists/getbytitle\('(?<title>(?:[^']|'')*)'\)|lists\((?:guid)?'(?<id>[^']+)'\))(?<rest>.*)$", RegexOptions.IgnoreCase)).Success)
            {
                string list = FindList(web, match.Groups["title"].Success ? match.Groups["title"].Value.Replace("''", "'") : null, match.Groups["id"].Value);
                ListCall(context, authority, list, method, match.Groups["rest"].Value, body);
            }
            else if ((match = Regex.Match(call, @"^web/getlist\('(?<url>(?:[^']|'')*)'\)(?<rest>.*)$", RegexOptions.IgnoreCase)).Success)
            {
                // Any address inside a library names that library.
                string list = ListOf(Resolve(match.Groups["url"].Value.Replace("''", "'"))) ?? throw new Failure(404, "List does not exist.");
                ListCall(context, authority, list, method, match.Groups["rest"].Value, body);
            }
            else if ((match = Regex.Match(call, @"^web/folders/add\('(?<url>(?:[^']|'')*)'\)", RegexOptions.IgnoreCase)).Success && method == "POST")
            {
                string folder = Resolve(match.Groups["url"].Value.Replace("''", "'"));
                if (ListOf(folder) == null)
                {
                    throw new Failure(404, "List does not exist.");
                }

                Directory.CreateDirectory(folder);
                WriteJson(context, D(FolderJson(authority, folder)));
            }
            else if ((match = Regex.Match(call, @"^web/getfolderbyserverrelative(?:url\(|path\(decodedurl=)'(?<url>(?:[^']|'')*)'\)/?(?<rest>.*)$", RegexOptions.IgnoreCase)).Success)
            {
                FolderCall(context, authority, Resolve(match.Groups["url"].Value.Replace("''", "'")), method, match.Groups["rest"].Value, body);
            }
            else if ((match = Regex.Match(call, @"^web/getfilebyserverrelative(?:url\(|path\(decodedurl=)'(?<url>(?:[^']|'')*)'\)/?(?<rest>.*)$", RegexOptions.IgnoreCase)).Success)
            {
                FileCall(context, authority, Resolve(match.Groups["url"].Value.Replace("''", "'")), method, match.Groups["rest"].Value);
            }
            else if (tenant != null && (lower.StartsWith("spsitemanager/") || lower.StartsWith("microsoft.online.sharepoint.tenantadministration.tenant/")))
            {
                lock (tenant.sync)
                {
                    tenant.Admin(context, authority, call, method, body);
                }
            }
            else if (lower.StartsWith("web/sitegroups"))
            {
                Groups(context, web, method, call.Substring(14), body);
            }
            else if (lower.StartsWith("web/ensureuser") && method == "POST")
            {
                WriteJson(context, D(EnsureUser(web, (string)JObject.Parse(Encoding.UTF8.GetString(body))["logonName"])));
            }
            else if (lower.StartsWith("web/getavailablewebtemplates"))
            {
                // The team site, and the template of each design package applied to the site.
                var applied = ((JObject)Load(web)["Solutions"] ?? new JObject()).Properties().Where(p => (bool)p.Value["Applied"]);
                var names = new[] { "STS#0" }.Concat(applied.Select(p => "{" + p.Value["Id"] + "}#" + p.Name));
                WriteJson(context, Results(names.Select(name => new JObject { ["Name"] = name, ["Title"] = name })));
            }
            else if (lower.StartsWith("microsoft.sharepoint.publishing.designpackage.") && method == "POST")
            {
                DesignPackage(web, lower.Substring(46), JObject.Parse(Encoding.UTF8.GetString(body)));
                WriteJson(context, D(new JObject()));
            }
            else
            {
                throw new Failure(400, "The request is not supported by this server: " + call);
            }
        }

        private void ListCall(HttpListenerContext context, string authority, string list, string method, string rest, byte[] body)
        {
            JObject metadata = Load(list);
            Match item = Regex.Match(rest, @"^/items\((\d+)\)", RegexOptions.IgnoreCase);
            if (rest.StartsWith("/rootfolder", StringComparison.OrdinalIgnoreCase))
            {
                FolderCall(context, authority, list, method, rest.Substring(11).TrimStart('/'), body);
                return;
            }

            if (rest.StartsWith("/fields", StringComparison.OrdinalIgnoreCase) && method == "POST")
            {
                string title = (string)JObject.Parse(Encoding.UTF8.GetString(body))["Title"];
                string internalName = title.Replace(" ", "_x0020_");
                ((JObject)metadata["Fields"])[title] = internalName;
                Save(Path.Combine(list, ".list.json"), metadata);
                WriteJson(context, D(new JObject { ["Title"] = title, ["InternalName"] = internalName, ["StaticName"] = internalName }));
            }
            else if (item.Success && method == "MERGE")
            {
                JObject row = (JObject)metadata["Items"][item.Groups[1].Value] ?? throw new Failure(404, "Item does not exist. It may have been deleted by another user.");
                var internalNames = ((JObject)metadata["Fields"]).Properties().Select(p => (string)p.Value).ToList();
                foreach (var field in JObject.Parse(Encoding.UTF8.GetString(body)).Properties().Where(p => p.Name != "__metadata"))
                {
                    if (!internalNames.Contains(field.Name))
                    {
                        throw new Failure(400, "The property '" + field.Name + "' does not exist on type '" + EntityType(metadata) + "'. Make sure to only use property names that are defined by the type.");
                    }

                    row[field.Name] = field.Value;
                }

                Save(Path.Combine(list, ".list.json"), metadata);
                context.Response.StatusCode = 204;
            }
            else if (Regex.IsMatch(rest, @"^/items/?(\?|$)", RegexOptions.IgnoreCase))
            {
                // Items in ID order, $top at a time; the next page starts after the last ID sent.
                var query = context.Request.QueryString;
                int top = int.TryParse(query["$top"], out int size) ? size : 100;
                Match skip = Regex.Match(query["$skiptoken"] ?? string.Empty, @"p_ID=(\d+)");
                int after = skip.Success ? int.Parse(skip.Groups[1].Value) : 0;
                var rows = Files(list).Select(f => EnsureItem(list, f)).Where(r => (int)r["ID"] > after).OrderBy(r => (int)r["ID"]).ToList();
                var page = rows.Take(top).Select(r => ItemJson(authority, list, Resolve((string)r["FileRef"]))).ToList();
                string next = rows.Count > top ? authority + context.Request.Url.AbsolutePath + "?" + string.Join("&", query.AllKeys.Where(k => k != "$skiptoken").Select(k => k + "=" + Uri.EscapeDataString(query[k]))) + "&$skiptoken=" + Uri.EscapeDataString("Paged=TRUE&p_ID=" + page.Last()["ID"]) : null;
                if (Verbose(context))
                {
                    WriteJson(context, new JObject { ["d"] = new JObject { ["results"] = new JArray(page), ["__next"] = next } });
                }
                else
                {
                    page.ForEach(i => i.Remove("__metadata"));
                    WriteJson(context, new JObject { ["value"] = new JArray(page), ["odata.nextLink"] = next });
                }
            }
            else if (rest.StartsWith("/getchanges", StringComparison.OrdinalIgnoreCase) && method == "POST")
            {
                // The change log is read off the files: an item changed after the time the token
                // carries ("1;3;list;ticks;n") is reported as added when its file is newer still.
                JObject query = (JObject)JObject.Parse(Encoding.UTF8.GetString(body))["query"];
                string[] token = ((string)query.SelectToken("ChangeTokenStart.StringValue") ?? "1;3;;0;-1").Split(';');
                var since = new DateTime(long.Parse(token[3]), DateTimeKind.Utc);
                var changes = new JArray();
                foreach (string file in (bool?)query["Item"] == true ? Files(list) : Enumerable.Empty<string>())
                {
                    int type = File.GetCreationTimeUtc(file) > since ? 1 : 2;
                    if (File.GetLastWriteTimeUtc(file) > since && (bool?)query[type == 1 ? "Add" : "Update"] == true)
                    {
                        changes.Add(new JObject { ["__metadata"] = new JObject { ["type"] = "SP.ChangeItem" }, ["ChangeType"] = type, ["ItemId"] = EnsureItem(list, file)["ID"], ["Time"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ssZ") });
                    }
                }

                WriteJson(context, new JObject { ["d"] = new JObject { ["results"] = changes } });
            }
            else if (item.Success)
            {
                string fileRef = (string)metadata["Items"][item.Groups[1].Value]?["FileRef"] ?? throw new Failure(404, "Item does not exist. It may have been deleted by another user.");
                WriteJson(context, D(ItemJson(authority, list, Resolve(fileRef))));
            }
            else if (Verbose(context))
            {
                WriteJson(context, D(ListJson(authority, list)));
            }
            else
            {
                WriteJson(context, ListJson(authority, list));
            }
        }

        private void FolderCall(HttpListenerContext context, string authority, string folder, string method, string rest, byte[] body)
        {
            if (!Directory.Exists(folder))
            {
                throw new Failure(404, "File Not Found.");
            }

            Match add = Regex.Match(rest, @"^files/add(?:usingpath)?\((?:url|decodedurl)='(?<name>(?:[^']|'')*)'(?:,\s*overwrite=(?<overwrite>true|false))?\)", RegexOptions.IgnoreCase);
            if (add.Success && method == "POST")
            {
                string file = Path.Combine(folder, add.Groups["name"].Value.Replace("''", "'"));
                if (File.Exists(file) && !string.Equals(add.Groups["overwrite"].Value, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Failure(400, "A file with the name " + Url(file) + " already exists.");
                }

                string list = ListOf(folder) ?? throw new Failure(400, "Files can only be added to a document library.");
                File.WriteAllBytes(file, body);
                EnsureItem(list, file);
                WriteJson(context, D(FileJson(authority, file)));
            }
            else if (rest.StartsWith("files", StringComparison.OrdinalIgnoreCase))
            {
                WriteJson(context, Results(Directory.GetFiles(folder).Where(f => !Path.GetFileName(f).StartsWith(".")).Select(f => FileJson(authority, f))));
            }
            else if (rest.StartsWith("folders", StringComparison.OrdinalIgnoreCase))
            {
                WriteJson(context, Results(SubFolders(folder).Select(f => FolderJson(authority, f))));
            }
            else
            {
                JObject json = FolderJson(authority, folder);
                if (context.Request.Url.Query.IndexOf("$expand=Folders", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    json["Folders"] = new JObject { ["results"] = new JArray(SubFolders(folder).Select(f => FolderJson(authority, f))) };
                }

                WriteJson(context, D(json));
            }
        }

        private void FileCall(HttpListenerContext context, string authority, string file, string method, string rest)
        {
            if (!File.Exists(file))
            {
                throw new Failure(404, "File Not Found.");
            }

            string list = ListOf(file);
            if (method == "DELETE")
            {
                File.Delete(file);
                JObject metadata = Load(list);
                ((JObject)metadata["Items"]).Properties().Where(p => string.Equals((string)p.Value["FileRef"], Url(file), StringComparison.OrdinalIgnoreCase)).ToList().ForEach(p => p.Remove());
                Save(Path.Combine(list, ".list.json"), metadata);
            }
            else if (rest.StartsWith("$value", StringComparison.OrdinalIgnoreCase))
            {
                Write(context, "application/octet-stream", File.ReadAllBytes(file));
            }
            else if (rest.StartsWith("listitemallfields", StringComparison.OrdinalIgnoreCase))
            {
                WriteJson(context, D(ItemJson(authority, list, file)));
            }
            else
            {
                WriteJson(context, D(FileJson(authority, file)));
            }
        }

        // ---- tenant administration, site groups and design packages ----

        /// <summary>Site collections are webs below "sites" that the admin site made; the root web is one too.</summary>
        private void Admin(HttpListenerContext context, string authority, string call, string method, byte[] body)
        {
            Match status = Regex.Match(call, @"^SPSiteManager/status\?url='(?<url>(?:[^']|'')*)'", RegexOptions.IgnoreCase);
            if (call.StartsWith("SPSiteManager/create", StringComparison.OrdinalIgnoreCase) && method == "POST")
            {
                JObject request = (JObject)JObject.Parse(Encoding.UTF8.GetString(body))["request"];
                string site = Resolve(Uri.UnescapeDataString(new Uri((string)request["Url"]).AbsolutePath));
                if (File.Exists(Path.Combine(site, ".web.json")))
                {
                    throw new Failure(400, "A site already exists at url " + (string)request["Url"] + ".");
                }

                string title = (string)request["Title"];
                Directory.CreateDirectory(site);
                Save(Path.Combine(site, ".web.json"), new JObject { ["Id"] = Guid.NewGuid().ToString(), ["Title"] = title, ["WebTemplate"] = request["WebTemplate"], ["Groups"] = new JObject { [title + " Owners"] = new JArray(), [title + " Members"] = new JArray(), [title + " Visitors"] = new JArray() } });
                string owner = (string)EnsureUser(site, (string)request["Owner"])["Title"];
                JObject metadata = Load(site);
                ((JArray)metadata["Groups"][title + " Owners"]).Add(owner);
                Save(Path.Combine(site, ".web.json"), metadata);
                NewList(Path.Combine(site, "Shared Documents"), "Documents", 101);
                NewList(Path.Combine(site, "_catalogs", "solutions"), "Solution Gallery", 121);
                WriteJson(context, D(SiteStatus(authority, site)));
            }
            else if (status.Success)
            {
                WriteJson(context, D(SiteStatus(authority, Resolve(Uri.UnescapeDataString(new Uri(status.Groups["url"].Value.Replace("''", "'")).AbsolutePath)))));
            }
            else if (call.StartsWith("Microsoft.Online.SharePoint.TenantAdministration.Tenant/GetSitePropertiesFromSharePointByFilters", StringComparison.OrdinalIgnoreCase) && method == "POST")
            {
                string sites = Path.Combine(root, "sites");
                var collections = new[] { root }.Concat(Directory.Exists(sites) ? Directory.GetDirectories(sites).Where(d => File.Exists(Path.Combine(d, ".web.json"))) : new string[0]);
                WriteJson(context, Results(collections.Select(site => new JObject { ["__metadata"] = new JObject { ["type"] = "Microsoft.Online.SharePoint.TenantAdministration.SiteProperties" }, ["Title"] = Load(site)["Title"], ["Url"] = authority + Url(site) })));
            }
            else
            {
                throw new Failure(400, "The request is not supported by this server: " + call);
            }
        }

        private JObject SiteStatus(string authority, string site)
        {
            bool ready = File.Exists(Path.Combine(site, ".web.json"));
            return new JObject { ["SiteId"] = ready ? (string)Load(site)["Id"] : Guid.Empty.ToString(), ["SiteStatus"] = ready ? 2 : 0, ["SiteUrl"] = authority + Url(site) };
        }

        /// <summary>The groups of the web ("Groups": title to member names) and the members of one by name.</summary>
        private void Groups(HttpListenerContext context, string web, string method, string rest, byte[] body)
        {
            JObject metadata = Load(web);
            JObject groups = (JObject)metadata["Groups"] ?? new JObject();
            Match group = Regex.Match(rest, @"^/getbyname\('(?<name>(?:[^']|'')*)'\)/users(?<rest>.*)$", RegexOptions.IgnoreCase);
            if (!group.Success)
            {
                WriteJson(context, Results(groups.Properties().Select((p, i) => new JObject { ["Id"] = i + 1, ["Title"] = p.Name, ["LoginName"] = p.Name })));
                return;
            }

            JArray members = (JArray)groups[group.Groups["name"].Value.Replace("''", "'")] ?? throw new Failure(404, "Group cannot be found.");
            if (method == "POST")
            {
                Match remove = Regex.Match(group.Groups["rest"].Value, @"^/removebyloginname\(@v\)\?@v='(?<login>(?:[^']|'')*)'", RegexOptions.IgnoreCase);
                string login = remove.Success ? remove.Groups["login"].Value.Replace("''", "'") : (string)JObject.Parse(Encoding.UTF8.GetString(body))["LoginName"];
                JProperty user = ((JObject)metadata["Users"] ?? new JObject()).Properties().FirstOrDefault(p => string.Equals((string)p.Value["LoginName"], login, StringComparison.OrdinalIgnoreCase))
                    ?? throw new Failure(404, "User cannot be found.");
                members.Where(member => (string)member == user.Name).ToList().ForEach(member => member.Remove());
                if (!remove.Success)
                {
                    members.Add(user.Name);
                }

                Save(Path.Combine(web, ".web.json"), metadata);
            }

            WriteJson(context, Results(members.Select(member => (JObject)metadata["Users"][(string)member])));
        }

        /// <summary>The web's user of that logon name (claims prefix or not), added to "Users" when new.</summary>
        private JObject EnsureUser(string web, string logonName)
        {
            JObject metadata = Load(web);
            string name = logonName.Substring(logonName.LastIndexOf('|') + 1);
            JObject users = (JObject)metadata["Users"] ?? (JObject)(metadata["Users"] = new JObject());
            if (users[name] == null)
            {
                users[name] = new JObject { ["Id"] = users.Count + 1, ["Title"] = name, ["LoginName"] = "i:0#.f|membership|" + name, ["Email"] = name };
                Save(Path.Combine(web, ".web.json"), metadata);
            }

            return (JObject)users[name];
        }

        /// <summary>Install takes a package stored on the server; apply offers its site template.</summary>
        private void DesignPackage(string web, string verb, JObject body)
        {
            JObject metadata = Load(web);
            JObject solutions = (JObject)metadata["Solutions"] ?? (JObject)(metadata["Solutions"] = new JObject());
            string name = (string)body["info"]["PackageName"];
            if (verb.StartsWith("install"))
            {
                if (!File.Exists(Resolve((string)body["path"])))
                {
                    throw new Failure(404, "File Not Found.");
                }

                solutions[name] = new JObject { ["Id"] = Guid.NewGuid().ToString(), ["Path"] = body["path"], ["Applied"] = false };
            }
            else
            {
                (solutions[name] ?? throw new Failure(404, "The design package " + name + " is not installed."))["Applied"] = true;
            }

            Save(Path.Combine(web, ".web.json"), metadata);
        }

        private static void NewList(string folder, string title, int baseTemplate)
        {
            Directory.CreateDirectory(folder);
            Save(Path.Combine(folder, ".list.json"), new JObject { ["Id"] = Guid.NewGuid().ToString(), ["Title"] = title, ["BaseTemplate"] = baseTemplate, ["NextId"] = 1, ["Fields"] = new JObject { ["Title"] = "Title" }, ["Items"] = new JObject() });
        }

        // ---- SOAP ----

        private void SoapCall(HttpListenerContext context, string web, string service)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            var response = new XElement(Sp + (call.Name.LocalName + "Response"));
            switch (service.ToLowerInvariant() + "/" + call.Name.LocalName)
            {
                case "copy.asmx/CopyIntoItems":
                    byte[] content = Convert.FromBase64String((string)call.Element(Sp + "Stream"));
                    var results = new XElement(Sp + "Results");
                    foreach (XElement destination in call.Element(Sp + "DestinationUrls").Elements())
                    {
                        string file = Resolve(Uri.UnescapeDataString(new Uri(destination.Value).AbsolutePath));
                        string list = Directory.Exists(Path.GetDirectoryName(file)) ? ListOf(file) : null;
                        var result = new XElement(Sp + "CopyResult", new XAttribute("DestinationUrl", destination.Value));
                        if (list == null)
                        {
                            result.Add(new XAttribute("ErrorCode", "DestinationInvalid"), new XAttribute("ErrorMessage", "The Copy web service method must be called on the same domain that contains the destination url."));
                        }
                        else
                        {
                            File.WriteAllBytes(file, content);
                            EnsureItem(list, file);
                            result.Add(new XAttribute("ErrorCode", "Success"));
                        }

                        results.Add(result);
                    }

                    response.Add(new XElement(Sp + "CopyIntoItemsResult", 0), results);
                    break;
                case "copy.asmx/GetItem":
                    string source = Resolve(Uri.UnescapeDataString(new Uri((string)call.Element(Sp + "Url")).AbsolutePath));
                    if (!File.Exists(source))
                    {
                        throw new Failure(404, "File Not Found.");
                    }

                    response.Add(new XElement(Sp + "GetItemResult", 0), new XElement(Sp + "Fields"), new XElement(Sp + "Stream", Convert.ToBase64String(File.ReadAllBytes(source))));
                    break;
                case "sitedata.asmx/GetURLSegments":
                    string target = Resolve(Uri.UnescapeDataString(new Uri((string)call.Element(Sp + "strURL")).AbsolutePath));
                    string owner = ListOf(target);
                    JObject row = owner == null ? null : EnsureItem(owner, target);
                    response.Add(new XElement(Sp + "GetURLSegmentsResult", owner != null ? "true" : "false"), new XElement(Sp + "strWebID", (string)Load(WebOf(target))["Id"]), new XElement(Sp + "strBucketWebID"),
                        new XElement(Sp + "strListID", owner == null ? null : "{" + Load(owner)["Id"] + "}"), new XElement(Sp + "strItemID", (string)row?["ID"]));
                    break;
                case "lists.asmx/GetList":
                    JObject metadata = Load(FindList(web, (string)call.Element(Sp + "listName"), (string)call.Element(Sp + "listName")));
                    response.Add(new XElement(Sp + "GetListResult", new XElement(Sp + "List", new XAttribute("ID", "{" + metadata["Id"] + "}"), new XAttribute("Title", (string)metadata["Title"]),
                        new XElement(Sp + "Fields", ((JObject)metadata["Fields"]).Properties().Select(p => new XElement(Sp + "Field", new XAttribute("DisplayName", p.Name), new XAttribute("Name", (string)p.Value)))))));
                    break;
                case "lists.asmx/UpdateListItems":
                    string updated = FindList(web, (string)call.Element(Sp + "listName"), (string)call.Element(Sp + "listName"));
                    JObject items = Load(updated);
                    var outcome = new XElement(Sp + "Results");
                    foreach (XElement method in call.Descendants().Where(e => e.Name.LocalName == "Method"))
                    {
                        var fields = method.Elements().Where(e => e.Name.LocalName == "Field").ToDictionary(e => (string)e.Attribute("Name"), e => e.Value);
                        JObject item = fields.ContainsKey("ID") ? (JObject)items["Items"][fields["ID"]] : null;
                        bool known = item != null && fields.Keys.All(k => k == "ID" || ((JObject)items["Fields"]).Properties().Any(p => (string)p.Value == k));
                        if (known)
                        {
                            fields.Where(f => f.Key != "ID").ToList().ForEach(f => item[f.Key] = f.Value);
                        }

                        outcome.Add(new XElement(Sp + "Result", new XAttribute("ID", method.Attribute("ID")?.Value + "," + method.Attribute("Cmd")?.Value), new XElement(Sp + "ErrorCode", known ? "0x00000000" : "0x81020016")));
                    }

                    Save(Path.Combine(updated, ".list.json"), items);
                    response.Add(new XElement(Sp + "UpdateListItemsResult", outcome));
                    break;
                default:
                    throw new Failure(400, "Unknown SOAP call " + service + " " + call.Name.LocalName);
            }

            var envelope = new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", response)));
            Write(context, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting)));
        }

        // ---- store ----

        /// <summary>Maps a server-relative URL to the service folder, matching names without case.</summary>
        private string Resolve(string serverRelativeUrl)
        {
            string relative = serverRelativeUrl.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? serverRelativeUrl.Substring(prefix.Length) : serverRelativeUrl;
            string current = root;
            foreach (string segment in relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string match = Directory.Exists(current) ? Directory.GetFileSystemEntries(current).FirstOrDefault(e => string.Equals(Path.GetFileName(e), segment, StringComparison.OrdinalIgnoreCase)) : null;
                current = match ?? Path.Combine(current, segment);
            }

            return current;
        }

        private string Url(string folder)
        {
            return prefix + folder.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
        }

        private string WebOf(string target)
        {
            string current = target;
            while (current.Length > root.Length && !File.Exists(Path.Combine(current, ".web.json")))
            {
                current = Path.GetDirectoryName(current);
            }

            return current.Length > root.Length ? current : root;
        }

        private string ListOf(string target)
        {
            string web = WebOf(target);
            for (string current = target; current.Length > web.Length; current = Path.GetDirectoryName(current))
            {
                if (File.Exists(Path.Combine(current, ".list.json")))
                {
                    return current;
                }
            }

            return null;
        }

        private string FindList(string web, string title, string id)
        {
            string trimmed = (id ?? string.Empty).Trim('{', '}');
            // The site's galleries live below "_catalogs".
            string catalogs = Path.Combine(web, "_catalogs");
            foreach (string folder in Directory.GetDirectories(web).Concat(Directory.Exists(catalogs) ? Directory.GetDirectories(catalogs) : new string[0]).Where(d => File.Exists(Path.Combine(d, ".list.json"))))
            {
                JObject metadata = Load(folder);
                if (string.Equals((string)metadata["Title"], title, StringComparison.OrdinalIgnoreCase) || string.Equals((string)metadata["Id"], trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }

            throw new Failure(404, "List '" + (title ?? id) + "' does not exist at site with URL '" + Url(web) + "'.");
        }

        private JObject EnsureItem(string list, string file)
        {
            JObject metadata = Load(list);
            var existing = ((JObject)metadata["Items"]).Properties().FirstOrDefault(p => string.Equals((string)p.Value["FileRef"], Url(file), StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                return (JObject)existing.Value;
            }

            int id = (int)metadata["NextId"];
            var item = new JObject { ["ID"] = id, ["FileRef"] = Url(file) };
            metadata["Items"][id.ToString()] = item;
            metadata["NextId"] = id + 1;
            Save(Path.Combine(list, ".list.json"), metadata);
            return item;
        }

        private static JObject Load(string folder)
        {
            string file = File.Exists(Path.Combine(folder, ".list.json")) ? Path.Combine(folder, ".list.json") : Path.Combine(folder, ".web.json");
            return JObject.Parse(File.ReadAllText(file));
        }

        private static void Save(string file, JObject json)
        {
            File.WriteAllText(file, json.ToString());
        }

        /// <summary>The files of a library, in all its folders.</summary>
        private static IEnumerable<string> Files(string list)
        {
            return Directory.GetFiles(list).Where(f => !Path.GetFileName(f).StartsWith(".")).Concat(SubFolders(list).SelectMany(Files));
        }

        /// <summary>Whether the caller asked for the verbose OData shape ("d", "results"); else the light one ("value").</summary>
        private static bool Verbose(HttpListenerContext context)
        {
            return (context.Request.Headers["Accept"] ?? string.Empty).IndexOf("odata=verbose", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static IEnumerable<string> SubFolders(string folder)
        {
            return Directory.GetDirectories(folder).Where(d => !Path.GetFileName(d).StartsWith(".") && !string.Equals(Path.GetFileName(d), "Forms", StringComparison.OrdinalIgnoreCase));
        }

        // ---- JSON shapes ----

        private static string EntityType(JObject list)
        {
            return "SP.Data." + ((string)list["Title"]).Replace(" ", "_x0020_") + "Item";
        }

        private JObject ListJson(string authority, string list)
        {
            JObject metadata = Load(list);
            return new JObject
            {
                ["Id"] = metadata["Id"],
                ["Title"] = metadata["Title"],
                ["BaseTemplate"] = metadata["BaseTemplate"] ?? 101,
                ["EntityTypeName"] = ((string)metadata["Title"]).Replace(" ", "_x0020_"),
                ["ItemCount"] = ((JObject)metadata["Items"]).Count,
                ["RootFolder"] = new JObject { ["ServerRelativeUrl"] = Url(list) },
            };
        }

        private JObject FolderJson(string authority, string folder)
        {
            string uri = authority + Uri.EscapeUriString(Url(WebOf(folder)) + "/_api/Web/GetFolderByServerRelativeUrl('" + Url(folder).Replace("'", "''") + "')");
            return new JObject
            {
                ["__metadata"] = new JObject { ["id"] = uri, ["uri"] = uri, ["type"] = "SP.Folder" },
                ["Name"] = Path.GetFileName(folder),
                ["ServerRelativeUrl"] = Url(folder),
                ["ItemCount"] = Directory.GetFileSystemEntries(folder).Count(e => !Path.GetFileName(e).StartsWith(".")),
                ["TimeLastModified"] = Directory.GetLastWriteTimeUtc(folder).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["UniqueId"] = Guid.NewGuid().ToString(),
            };
        }

        private JObject FileJson(string authority, string file)
        {
            return new JObject
            {
                ["__metadata"] = new JObject { ["type"] = "SP.File" },
                ["Name"] = Path.GetFileName(file),
                ["ServerRelativeUrl"] = Url(file),
                ["Length"] = new FileInfo(file).Length.ToString(),
                ["TimeLastModified"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["UniqueId"] = Guid.NewGuid().ToString(),
                ["ListItemAllFields"] = new JObject { ["__deferred"] = new JObject { ["uri"] = authority + Uri.EscapeUriString(Url(WebOf(file)) + "/_api/Web/GetFileByServerRelativeUrl('" + Url(file).Replace("'", "''") + "')/ListItemAllFields") } },
            };
        }

        private JObject ItemJson(string authority, string list, string file)
        {
            JObject metadata = Load(list);
            JObject row = EnsureItem(list, file);
            string uri = authority + Uri.EscapeUriString(Url(WebOf(list)) + "/_api/Web/Lists(guid'" + metadata["Id"] + "')/Items(" + row["ID"] + ")");
            var item = new JObject { ["__metadata"] = new JObject { ["id"] = uri, ["uri"] = uri, ["etag"] = "\"1\"", ["type"] = EntityType(metadata) }, ["Id"] = row["ID"], ["ID"] = row["ID"] };
            foreach (var field in ((JObject)metadata["Fields"]).Properties())
            {
                item[(string)field.Value] = row[(string)field.Value] ?? JValue.CreateNull();
            }

            string modified = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ssZ");
            item["FileRef"] = Url(file);
            item["FileLeafRef"] = Path.GetFileName(file);
            item["FileDirRef"] = Url(Path.GetDirectoryName(file));
            item["Modified"] = item["Last_x0020_Modified"] = modified;
            item["FileSizeDisplay"] = item["File_x0020_Size"] = new FileInfo(file).Length.ToString();

            return item;
        }

        private static JObject D(JObject value) => new JObject { ["d"] = value };

        private static JObject Results(IEnumerable<JObject> values) => new JObject { ["d"] = new JObject { ["results"] = new JArray(values) } };

        private static void WriteJson(HttpListenerContext context, JObject json)
        {
            Write(context, "application/json;odata=verbose;charset=utf-8", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        private static void Write(HttpListenerContext context, string contentType, byte[] content)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
