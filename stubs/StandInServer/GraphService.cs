// Stands in for Microsoft Graph (v1.0, under the prefix /graph, optionally followed by /v1.0): the signed-in
// user's profile and messages, SharePoint sites with their lists and list items (file, fields), sharing links to
// sites and the search of list items. Everything lives in the service folder: "me.json", one file per message in
// "messages", and a folder per site in "sites" (site.json, then a folder per list with list.json and its items
// as <id>.json plus the file's content as <id>.bin). Every call needs a bearer token, except the content
// address handed out as "@microsoft.graph.downloadUrl" and an upload session's address, which are pre-authorised
// as in Graph. A site is made when it is first named by its address (GET /sites/{host}:/{path}); the one named by
// its host alone is the tenant's root site (GET /sites/root); an upload to its drive makes the "Documents" list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public partial class GraphService
    {
        private readonly object sync = new object();
        private readonly string root;
        private readonly string prefix;

        public GraphService(string folder, string prefix)
        {
            this.root = folder;
            this.prefix = prefix;
            Directory.CreateDirectory(Path.Combine(folder, "messages"));
            Directory.CreateDirectory(Path.Combine(folder, "sites"));
        }

        private sealed class Failure : Exception
        {
            public Failure(int status, string code, string message) : base(message) { Status = status; Code = code; }

            public int Status { get; }

            public string Code { get; }
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Substring(prefix.Length).Trim('/');
            if (path.StartsWith("v1.0/", StringComparison.OrdinalIgnoreCase) || path.StartsWith("beta/", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(path.IndexOf('/') + 1);
            }

            string[] segments = path.Split('/').Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod.ToUpperInvariant();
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
                    bool download = (segments.Length == 8 && segments[0] == "sites" && segments[6] == "driveItem" && segments[7] == "content")
                        || (segments.Length == 2 && segments[0] == "uploads");
                    string authorization = request.Headers["Authorization"] ?? string.Empty;
                    if (!download && (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || authorization.Substring(7).Trim().Length == 0))
                    {
                        throw new Failure(401, "InvalidAuthenticationToken", "Access token is empty.");
                    }

                    Route(context, segments, method, body);
                }
            }
            catch (Failure failure)
            {
                context.Response.StatusCode = failure.Status;
                Http.Write(context, new JObject { ["error"] = new JObject { ["code"] = failure.Code, ["message"] = failure.Message } });
            }
        }

        private void Route(HttpListenerContext context, string[] s, string method, byte[] body)
        {
            var query = context.Request.QueryString;
            string authority = context.Request.Url.GetLeftPart(UriPartial.Authority);
            if (s.Length > 1 && s[0] == "sites" && s[1].EndsWith(":"))
            {
                // "sites/{host}:/{path}[:/...]" names the site by its address: one segment "{host}:/{path}".
                int end = Array.FindIndex(s, 2, x => x.EndsWith(":"));
                int last = end < 0 ? s.Length - 1 : end;
                string key = s[1] + "/" + string.Join("/", s.Skip(2).Take(last - 1)).TrimEnd(':');
                s = new[] { "sites", key }.Concat(s.Skip(last + 1)).ToArray();
            }

            if (s.Length == 1 && s[0] == "me")
            {
                string file = Path.Combine(root, "me.json");
                JObject me = File.Exists(file) ? Read(file) : new JObject { ["id"] = Guid.NewGuid().ToString() };
                if (method == "PATCH" || !File.Exists(file))
                {
                    me.Merge(Json(method == "PATCH" ? body : new byte[0]));
                    File.WriteAllText(file, me.ToString());
                }

                Http.Write(context, Select(me, query["$select"]));
            }
            else if (s.Length == 2 && s[0] == "me" && s[1] == "messages")
            {
                if (method == "POST")
                {
                    context.Response.StatusCode = 201;
                    Http.Write(context, CreateMessage(Json(body)));
                    return;
                }

                IEnumerable<JObject> messages = Directory.GetFiles(Path.Combine(root, "messages"), "*.json").Select(f => Read(f));
                string orderBy = query["$orderby"];
                if (!string.IsNullOrEmpty(orderBy))
                {
                    string[] order = orderBy.Split(' ');
                    messages = order.Length > 1 && order[1] == "desc" ? messages.OrderByDescending(m => (string)m[order[0]], StringComparer.Ordinal) : messages.OrderBy(m => (string)m[order[0]], StringComparer.Ordinal);
                }

                if (int.TryParse(query["$top"], out int top))
                {
                    messages = messages.Take(top);
                }

                Http.Write(context, new JObject { ["value"] = new JArray(messages.Select(m => Shape(m, query)).ToArray()) });
            }
            else if (s.Length == 3 && s[0] == "me" && s[1] == "messages")
            {
                string file = Path.Combine(root, "messages", Name(s[2]) + ".json");
                if (!File.Exists(file))
                {
                    throw new Failure(404, "ErrorItemNotFound", "The specified object was not found in the store.");
                }

                JObject message = Read(file);
                if (method == "PATCH")
                {
                    Update(message, Json(body));
                    File.WriteAllText(file, message.ToString());
                }

                Http.Write(context, Shape(message, query));
            }
            else if (s.Length == 3 && s[0] == "shares" && s[2] == "site")
            {
                string url = Shared(s[1]);
                JObject site = Sites().Where(x => url.StartsWith((string)x["webUrl"], StringComparison.OrdinalIgnoreCase)).OrderByDescending(x => ((string)x["webUrl"]).Length).FirstOrDefault()
                    ?? throw new Failure(404, "itemNotFound", "The sharing link no longer exists, or you do not have permission to access it.");
                Http.Write(context, Select(site, query["$select"]));
            }
            else if (s.Length == 2 && s[0] == "sites" && s[1] == "root")
            {
                JObject site = Sites().FirstOrDefault(x => new Uri((string)x["webUrl"]).AbsolutePath == "/") ?? throw new Failure(404, "itemNotFound", "Requested site could not be found");
                site["siteCollection"] = new JObject { ["hostname"] = new Uri((string)site["webUrl"]).Host };
                Http.Write(context, Select(site, query["$select"]));
            }
            else if (s.Length == 2 && s[0] == "sites")
            {
                Http.Write(context, Select(Site(s[1], true), query["$select"]));
            }
            else if (s.Length >= 4 && s[0] == "sites" && s[2] == "drive" && s[3].StartsWith("root:") && method == "PUT")
            {
                // PUT /sites/{id}/drive/root:/{path}:/content
                JObject site = Site(s[1], false);
                string name = string.Join("/", s.Skip(3)).Substring(5).Trim('/');
                name = name.Substring(0, name.LastIndexOf(':')).Trim('/');
                context.Response.StatusCode = 201;
                Http.Write(context, DriveItem(authority, site, Upload(site, "Documents", name, body)));
            }
            else if (s.Length >= 7 && s[0] == "sites" && s[2] == "lists" && s[4] == "items")
            {
                JObject site = Site(s[1], false);
                string list = List(site, s[3]);
                string itemFile = Path.Combine(list, Name(s[5]) + ".json");
                if (!File.Exists(itemFile))
                {
                    throw new Failure(404, "itemNotFound", "The resource could not be found.");
                }

                JObject item = Read(itemFile);
                string rest = string.Join("/", s.Skip(6));
                if (rest == "fields")
                {
                    if (method == "PATCH")
                    {
                        // Every field given is kept; the list's columns are not checked.
                        ((JObject)item["fields"]).Merge(Json(body));
                        item["lastModifiedDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        File.WriteAllText(itemFile, item.ToString());
                    }

                    Http.Write(context, item["fields"]);
                }
                else if (rest == "driveItem")
                {
                    Http.Write(context, DriveItem(authority, site, item));
                }
                else if (rest == "driveItem/content")
                {
                    byte[] content = File.ReadAllBytes(Path.ChangeExtension(itemFile, ".bin"));
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                else
                {
                    throw new Failure(400, "invalidRequest", "The request is not supported by this server: " + rest);
                }
            }
            else if (s.Length == 2 && s[0] == "search" && s[1] == "query" && method == "POST")
            {
                var results = new JArray();
                foreach (JObject search in Json(body)["requests"])
                {
                    results.Add(Search(search));
                }

                Http.Write(context, new JObject { ["value"] = results });
            }
            else if (!TeamsAndDrives(context, s, method, body) && !MailboxesAndUploads(context, s, method, body))
            {
                throw new Failure(400, "BadRequest", "The request is not supported by this server: " + method + " " + string.Join("/", s));
            }
        }

        // ---- messages ----

        private JObject CreateMessage(JObject message)
        {
            string id = Guid.NewGuid().ToString("N");
            message["id"] = id;
            message["createdDateTime"] = message["lastModifiedDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            message["sentDateTime"] = message["sentDateTime"] ?? message["createdDateTime"];
            // The store gives each message its MAPI entry id (PR_ENTRYID) and a conversation.
            byte[] entryId = new byte[70];
            byte[] conversation = new byte[22];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(entryId);
                random.GetBytes(conversation);
            }

            Array.Clear(entryId, 0, 4);
            message["conversationId"] = message["conversationId"] ?? Convert.ToBase64String(conversation);
            var properties = (JArray)message["singleValueExtendedProperties"] ?? new JArray();
            properties.Add(new JObject { ["id"] = "Binary 0xfff", ["value"] = Convert.ToBase64String(entryId) });
            message["singleValueExtendedProperties"] = new JArray(properties.Select(p => new JObject { ["id"] = PropertyId((string)p["id"]), ["value"] = p["value"] }));
            File.WriteAllText(Path.Combine(root, "messages", id + ".json"), message.ToString());
            return message;
        }

        private static void Update(JObject message, JObject changes)
        {
            var properties = (JArray)message["singleValueExtendedProperties"] ?? new JArray();
            foreach (JObject change in (JArray)changes["singleValueExtendedProperties"] ?? new JArray())
            {
                string id = PropertyId((string)change["id"]);
                properties.Where(p => string.Equals((string)p["id"], id, StringComparison.OrdinalIgnoreCase)).ToList().ForEach(p => p.Remove());
                properties.Add(new JObject { ["id"] = id, ["value"] = change["value"] });
            }

            changes.Remove("singleValueExtendedProperties");
            message.Merge(changes);
            message["singleValueExtendedProperties"] = properties;
            message["lastModifiedDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>The selected properties (all when none is asked for), and the extended properties only when expanded and matching the filter's ids.</summary>
        private static JObject Shape(JObject message, System.Collections.Specialized.NameValueCollection query)
        {
            JObject shaped = Select(message, query["$select"]);
            shaped.Remove("singleValueExtendedProperties");
            string expand = query["$expand"] ?? string.Empty;
            if (expand.StartsWith("singleValueExtendedProperties", StringComparison.OrdinalIgnoreCase))
            {
                var ids = Regex.Matches(expand, @"id eq '([^']*)'").Cast<Match>().Select(m => PropertyId(m.Groups[1].Value)).ToList();
                shaped["singleValueExtendedProperties"] = new JArray(((JArray)message["singleValueExtendedProperties"] ?? new JArray())
                    .Where(p => ids.Count == 0 || ids.Contains((string)p["id"], StringComparer.OrdinalIgnoreCase)));
            }

            return shaped;
        }

        /// <summary>Tagged property ids as Exchange gives them back: "Binary 0x0FFF" becomes "Binary 0xfff".</summary>
        private static string PropertyId(string id)
        {
            Match tag = Regex.Match(id ?? string.Empty, @"^(\w+)\s+0x([0-9A-Fa-f]+)$");
            return tag.Success ? tag.Groups[1].Value + " 0x" + tag.Groups[2].Value.TrimStart('0').ToLowerInvariant() : id;
        }

        // ---- sites, lists, items ----

        /// <summary>Adds to a site's list the columns it lacks (kept by name in its list.json): 201 when any was added, 200 when it had them all, 404 without the list.</summary>
        internal int AddColumns(string siteId, string listId, IEnumerable<JObject> columns)
        {
            lock (sync)
            {
                string file;
                try
                {
                    file = Path.Combine(List(Site(siteId, false), listId), "list.json");
                }
                catch (Failure)
                {
                    return 404;
                }

                JObject list = Read(file);
                var have = (JArray)list["columns"] ?? new JArray();
                var added = columns.Where(c => !have.Any(h => string.Equals((string)h["name"], (string)c["name"], StringComparison.OrdinalIgnoreCase))).ToList();
                added.ForEach(have.Add);
                list["columns"] = have;
                File.WriteAllText(file, list.ToString());
                return added.Count > 0 ? 201 : 200;
            }
        }

        private IEnumerable<JObject> Sites()
        {
            return Directory.GetDirectories(Path.Combine(root, "sites")).Select(d => Read(Path.Combine(d, "site.json")));
        }

        /// <summary>A site by its id or by "{host}:/{path}"; the latter makes the site when <paramref name="create"/> is set.</summary>
        private JObject Site(string key, bool create)
        {
            int colon = key.IndexOf(':');
            if (colon < 0)
            {
                string file = Path.Combine(root, "sites", Name(key), "site.json");
                return File.Exists(file) ? Read(file) : throw new Failure(404, "itemNotFound", "Requested site could not be found");
            }

            string url = "https://" + key.Substring(0, colon) + "/" + key.Substring(colon + 1).Trim('/', ':');
            JObject site = Sites().FirstOrDefault(x => string.Equals((string)x["webUrl"], url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                if (!create)
                {
                    throw new Failure(404, "itemNotFound", "Requested site could not be found");
                }

                string id = Guid.NewGuid().ToString();
                site = new JObject
                {
                    ["id"] = id,
                    ["name"] = url.TrimEnd('/').Substring(url.TrimEnd('/').LastIndexOf('/') + 1),
                    ["webUrl"] = url.TrimEnd('/'),
                    ["sharepointIds"] = new JObject { ["siteId"] = id, ["siteUrl"] = url.TrimEnd('/') },
                };
                Directory.CreateDirectory(Path.Combine(root, "sites", id));
                File.WriteAllText(Path.Combine(root, "sites", id, "site.json"), site.ToString());
            }

            return site;
        }

        /// <summary>The folder of a list of the site, by id or by name.</summary>
        private string List(JObject site, string key)
        {
            string folder = Path.Combine(root, "sites", (string)site["id"]);
            foreach (string list in Directory.GetDirectories(folder))
            {
                JObject json = Read(Path.Combine(list, "list.json"));
                if (string.Equals((string)json["id"], key, StringComparison.OrdinalIgnoreCase) || string.Equals((string)json["name"], key, StringComparison.OrdinalIgnoreCase))
                {
                    return list;
                }
            }

            throw new Failure(404, "itemNotFound", "List not found");
        }

        private JObject Upload(JObject site, string listName, string name, byte[] content)
        {
            string list;
            try
            {
                list = List(site, listName);
            }
            catch (Failure)
            {
                string listId = Guid.NewGuid().ToString();
                list = Path.Combine(root, "sites", (string)site["id"], listId);
                Directory.CreateDirectory(list);
                File.WriteAllText(Path.Combine(list, "list.json"), new JObject { ["id"] = listId, ["name"] = listName, ["nextId"] = 1 }.ToString());
            }

            JObject listJson = Read(Path.Combine(list, "list.json"));
            JObject item = Directory.GetFiles(list, "*.json").Where(f => Path.GetFileName(f) != "list.json").Select(f => Read(f))
                .FirstOrDefault(i => string.Equals((string)i["name"], name, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                int id = (int)listJson["nextId"];
                listJson["nextId"] = id + 1;
                File.WriteAllText(Path.Combine(list, "list.json"), listJson.ToString());
                item = new JObject
                {
                    ["id"] = id.ToString(),
                    ["name"] = name,
                    ["siteId"] = site["id"],
                    ["listId"] = listJson["id"],
                    ["driveItemId"] = Guid.NewGuid().ToString("N"),
                    ["webUrl"] = site["webUrl"] + "/" + listName + "/" + name,
                    ["createdDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    ["fields"] = new JObject { ["FileLeafRef"] = name },
                };
            }

            item["lastModifiedDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            item["size"] = content.Length;
            File.WriteAllText(Path.Combine(list, item["id"] + ".json"), item.ToString());
            File.WriteAllBytes(Path.Combine(list, item["id"] + ".bin"), content);
            return item;
        }

        private JObject DriveItem(string authority, JObject site, JObject item)
        {
            return new JObject
            {
                ["id"] = item["driveItemId"],
                ["name"] = item["name"],
                ["size"] = item["size"],
                ["webUrl"] = item["webUrl"],
                ["lastModifiedDateTime"] = item["lastModifiedDateTime"],
                ["file"] = new JObject(),
                ["@microsoft.graph.downloadUrl"] = authority + prefix + "/v1.0/sites/" + site["id"] + "/lists/" + item["listId"] + "/items/" + item["id"] + "/driveItem/content",
            };
        }

        private static string Shared(string token)
        {
            // "u!" then the unpadded base64url of the address.
            string encoded = token.Substring(2).Replace('_', '/').Replace('-', '+');
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded.PadRight(encoded.Length + (4 - encoded.Length % 4) % 4, '=')));
        }

        // ---- search ----

        /// <summary>
        /// Searches the list items with a KQL subset: terms joined by AND, each "*", "prop:value", "prop:(a OR b)",
        /// "prop:\"value\"" (path: a prefix of the address) or a comparison ("prop&lt;value", "prop&gt;=value"...).
        /// </summary>
        private JObject Search(JObject request)
        {
            var items = new List<JObject>();
            foreach (string site in Directory.GetDirectories(Path.Combine(root, "sites")))
            {
                foreach (string list in Directory.GetDirectories(site))
                {
                    items.AddRange(Directory.GetFiles(list, "*.json").Where(f => Path.GetFileName(f) != "list.json").Select(f => Read(f)));
                }
            }

            string kql = (string)request["query"]["queryString"] ?? "*";
            foreach (Match term in Regex.Matches(kql, @"(?<prop>\w+)\s*(?<op><=|>=|<|>|:|=)\s*(?<value>\([^)]*\)|""[^""]*""|\S+)"))
            {
                string prop = term.Groups["prop"].Value, op = term.Groups["op"].Value, value = term.Groups["value"].Value;
                items = items.Where(item => Matches(item, prop, op, value)).ToList();
            }

            var sort = ((JArray)request["sortProperties"] ?? new JArray()).FirstOrDefault();
            if (sort != null)
            {
                Func<JObject, string> key = item => Value(item, (string)sort["name"]);
                items = ((bool?)sort["isDescending"] ?? false) ? items.OrderByDescending(key, StringComparer.Ordinal).ToList() : items.OrderBy(key, StringComparer.Ordinal).ToList();
            }

            int from = (int?)request["from"] ?? 0;
            int size = (int?)request["size"] ?? 25;
            var fields = ((JArray)request["fields"] ?? new JArray()).Select(f => (string)f).ToList();
            var hits = items.Skip(from).Take(size).Select(item =>
            {
                var resourceFields = new JObject();
                foreach (string field in fields)
                {
                    string value = Value(item, field);
                    if (value != null)
                    {
                        resourceFields[field] = ((JObject)item["fields"]).Properties().FirstOrDefault(p => string.Equals(p.Name, field, StringComparison.OrdinalIgnoreCase))?.Value ?? value;
                    }
                }

                return new JObject
                {
                    ["hitId"] = item["id"],
                    ["rank"] = 1,
                    ["summary"] = string.Empty,
                    ["resource"] = new JObject { ["@odata.type"] = "#microsoft.graph.listItem", ["id"] = item["id"], ["webUrl"] = item["webUrl"], ["fields"] = resourceFields },
                };
            });
            var container = new JObject { ["hits"] = new JArray(hits.ToArray()), ["total"] = items.Count, ["moreResultsAvailable"] = items.Count > from + size };
            return new JObject { ["searchTerms"] = new JArray(), ["hitsContainers"] = new JArray(container) };
        }

        /// <summary>A managed property of a list item, as text (times as ISO 8601 UTC).</summary>
        private static string Value(JObject item, string property)
        {
            switch (property.ToLowerInvariant())
            {
                case "id": return (string)item["id"];
                case "weburl":
                case "path": return (string)item["webUrl"];
                case "lastmodifiedtime": return (string)item["lastModifiedDateTime"];
                case "siteid": return (string)item["siteId"];
                case "listid":
                case "parentid": return (string)item["listId"];
                case "filename": return (string)item["name"];
                case "filetype": return Path.GetExtension((string)item["name"]).TrimStart('.');
                case "size": return (string)item["size"];
                default:
                    JToken field = ((JObject)item["fields"]).Properties().FirstOrDefault(p => string.Equals(p.Name, property, StringComparison.OrdinalIgnoreCase))?.Value;
                    return field == null || field.Type == JTokenType.Null ? null : field.Type == JTokenType.Date ? ((DateTime)field).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") : field.ToString(Formatting.None).Trim('"');
            }
        }

        private static bool Matches(JObject item, string property, string op, string value)
        {
            string actual = Value(item, property);
            if (actual == null)
            {
                return false;
            }

            if (op == ":" || op == "=")
            {
                if (value.StartsWith("("))
                {
                    return value.Trim('(', ')').Split(new[] { " OR " }, StringSplitOptions.RemoveEmptyEntries).Any(v => string.Equals(v.Trim(), actual, StringComparison.OrdinalIgnoreCase));
                }

                string text = value.Trim('"');
                return property.Equals("path", StringComparison.OrdinalIgnoreCase) ? actual.StartsWith(text, StringComparison.OrdinalIgnoreCase) : string.Equals(text, actual, StringComparison.OrdinalIgnoreCase);
            }

            // Comparisons: times when both sides read as times, else text.
            int compare = DateTime.TryParse(actual, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime left)
                && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime right)
                ? left.CompareTo(right) : string.CompareOrdinal(actual, value);
            switch (op)
            {
                case "<": return compare < 0;
                case "<=": return compare <= 0;
                case ">": return compare > 0;
                default: return compare >= 0;
            }
        }

        // ---- helpers ----

        /// <summary>A stored JSON file, its times kept as the text they were written as.</summary>
        private static JObject Read(string file)
        {
            return JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static JObject Json(byte[] body)
        {
            return body.Length == 0 ? new JObject() : JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(body), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static JObject Select(JObject value, string select)
        {
            if (string.IsNullOrEmpty(select))
            {
                return (JObject)value.DeepClone();
            }

            var names = select.Split(',').Select(n => n.Trim()).Concat(new[] { "id" }).ToList();
            return new JObject(value.Properties().Where(p => names.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).Select(p => new JProperty(p.Name, p.Value)));
        }

        /// <summary>Keeps an id from naming anything outside its folder.</summary>
        private static string Name(string id)
        {
            if (id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains(".."))
            {
                throw new Failure(400, "invalidRequest", "Invalid id.");
            }

            return id;
        }
    }
}
