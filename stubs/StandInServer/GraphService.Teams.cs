// Part of the Microsoft Graph stand-in (see GraphService.cs): teams with their channels, and drives with
// their folders and files. A team is "teams/<id>/team.json" with its channels in "teams/<id>/channels";
// a drive is the folder "drives/<id>" (a team's drive has the team's id, the signed-in user's drive is
// "me"), and its items are the plain folders and files below it, an item's id being its drive and its path
// in the drive (URL-safe base64; "root" also names the root), so each item has an id of its own. Lists
// honour $top (paged with @odata.nextLink) and $search (name contains the text); both are also taken
// without "$".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public partial class GraphService
    {
        /// <summary>Answers the teams and drives calls; false for any other call.</summary>
        private bool TeamsAndDrives(HttpListenerContext context, string[] p, string method, byte[] body)
        {
            var collections = new[] { "teams", "channels", "groups", "drives", "items" };
            string route = method + " " + string.Join("/", p.Select((x, i) => i > 0 && collections.Contains(p[i - 1]) ? "{}" : x));
            string authority = context.Request.Url.GetLeftPart(UriPartial.Authority);
            Directory.CreateDirectory(Path.Combine(root, "teams"));
            Directory.CreateDirectory(Path.Combine(root, "drives", "me"));
            JToken result;
            switch (route)
            {
                case "GET me/joinedTeams":
                    result = new JArray(Directory.GetDirectories(Path.Combine(root, "teams")).Select(t => Load(Path.Combine(t, "team.json"))));
                    break;
                case "POST teams":
                    result = CreateTeam((string)Json(body)["displayName"]);
                    break;
                case "GET teams/{}/channels":
                    TeamFile(p[1]);
                    result = new JArray(Directory.GetFiles(Path.Combine(root, "teams", p[1], "channels"), "*.json").Select(Load));
                    break;
                case "POST teams/{}/channels":
                    JObject channel = Json(body);
                    result = CreateChannel(p[1], (string)channel["displayName"], (string)channel["membershipType"] ?? "standard");
                    break;
                case "GET teams/{}/channels/{}":
                    result = Load(ChannelFile(p[1], p[3]));
                    break;
                case "GET teams/{}/channels/{}/filesFolder":
                    result = Item(authority, p[1], (string)Load(ChannelFile(p[1], p[3]))["displayName"]);
                    break;
                case "GET groups/{}/drive":
                    TeamFile(p[1]);
                    result = Drive(authority, p[1]);
                    break;
                case "GET me/drive":
                    result = Drive(authority, "me");
                    break;
                case "GET drives/{}":
                    result = Drive(authority, p[1]);
                    break;
                case "GET drives/{}/root":
                    result = Item(authority, p[1], string.Empty);
                    break;
                case "GET drives/{}/items/{}":
                    result = Item(authority, p[1], ItemPath(p[1], p[3]));
                    break;
                case "GET drives/{}/root/children":
                    result = Children(authority, p[1], string.Empty);
                    break;
                case "GET drives/{}/items/{}/children":
                    result = Children(authority, p[1], ItemPath(p[1], p[3]));
                    break;
                case "POST drives/{}/root/children":
                    result = CreateFolder(authority, p[1], string.Empty, Json(body));
                    break;
                case "POST drives/{}/items/{}/children":
                    result = CreateFolder(authority, p[1], ItemPath(p[1], p[3]), Json(body));
                    break;
                default:
                    return false;
            }

            if (result is JArray list)
                result = Page(list, context.Request, authority);
            if (method == "POST")
                context.Response.StatusCode = 201;
            Http.Write(context, result);
            return true;
        }

        private JObject CreateTeam(string displayName)
        {
            string id = Guid.NewGuid().ToString();
            Directory.CreateDirectory(Path.Combine(root, "teams", id, "channels"));
            Directory.CreateDirectory(Path.Combine(root, "drives", id));
            var team = new JObject { ["id"] = id, ["displayName"] = displayName };
            File.WriteAllText(Path.Combine(root, "teams", id, "team.json"), team.ToString());
            CreateChannel(id, "General", "standard");
            return team;
        }

        /// <summary>A channel's files live in a folder of the team's drive named after the channel, as in Teams.</summary>
        private JObject CreateChannel(string teamId, string displayName, string membershipType)
        {
            TeamFile(teamId);
            string id = "19:" + Guid.NewGuid().ToString("N") + "@thread.tacv2";
            var channel = new JObject { ["id"] = id, ["displayName"] = displayName, ["membershipType"] = membershipType };
            File.WriteAllText(Path.Combine(root, "teams", teamId, "channels", Name(id) + ".json"), channel.ToString());
            Directory.CreateDirectory(Path.Combine(root, "drives", teamId, displayName));
            return channel;
        }

        private JObject CreateFolder(string authority, string driveId, string parent, JObject body)
        {
            string name = (string)body["name"];
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(new[] { '/', '\\', ':' }) >= 0)
                throw new Failure(400, "invalidRequest", "Invalid name.");
            string folder = FullPath(driveId, parent);
            if (!Directory.Exists(folder))
                throw new Failure(404, "itemNotFound", "The resource could not be found.");
            if (Directory.Exists(Path.Combine(folder, name)) || File.Exists(Path.Combine(folder, name)))
                throw new Failure(409, "nameAlreadyExists", "The specified item name already exists.");
            Directory.CreateDirectory(Path.Combine(folder, name));
            return Item(authority, driveId, Combine(parent, name));
        }

        private JArray Children(string authority, string driveId, string parent)
        {
            string folder = FullPath(driveId, parent);
            if (!Directory.Exists(folder))
                throw new Failure(404, "itemNotFound", "The resource could not be found.");
            return new JArray(Directory.GetFileSystemEntries(folder).OrderBy(e => e, StringComparer.OrdinalIgnoreCase)
                .Select(e => Item(authority, driveId, Combine(parent, Path.GetFileName(e)))));
        }

        private JObject Drive(string authority, string driveId)
        {
            if (!Directory.Exists(Path.Combine(root, "drives", Name(driveId))))
                throw new Failure(404, "itemNotFound", "The resource could not be found.");
            return new JObject { ["id"] = driveId, ["driveType"] = driveId == "me" ? "business" : "documentLibrary", ["webUrl"] = WebUrl(authority, driveId, string.Empty) };
        }

        private JObject Item(string authority, string driveId, string path)
        {
            string full = FullPath(driveId, path);
            bool isFolder = Directory.Exists(full);
            if (!isFolder && !File.Exists(full))
                throw new Failure(404, "itemNotFound", "The resource could not be found.");
            var item = new JObject
            {
                ["id"] = IdOf(driveId + "/" + path),
                ["name"] = path.Length == 0 ? "root" : Path.GetFileName(path),
                ["webUrl"] = WebUrl(authority, driveId, path),
                ["parentReference"] = path.Length == 0
                    ? new JObject { ["driveId"] = driveId }
                    : new JObject { ["driveId"] = driveId, ["id"] = IdOf(driveId + "/" + Path.GetDirectoryName(path).Replace('\\', '/')) },
            };
            if (isFolder)
                item["folder"] = new JObject { ["childCount"] = Directory.GetFileSystemEntries(full).Length };
            else
                item["file"] = new JObject();
            return item;
        }

        /// <summary>Returns one page of the list as Graph does, with a next link while items remain.</summary>
        private static JObject Page(JArray list, HttpListenerRequest request, string authority)
        {
            var query = request.QueryString;
            string search = query["$search"] ?? query["search"];
            IEnumerable<JToken> items = list;
            if (!string.IsNullOrEmpty(search))
            {
                search = search.Trim('"', '*');
                items = items.Where(i => ((string)i["name"] ?? (string)i["displayName"] ?? string.Empty).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            int skip = int.TryParse(query["$skiptoken"], out int s) ? s : 0;
            int top = int.TryParse(query["$top"] ?? query["top"], out int t) && t > 0 ? t : 200;
            var all = items.ToList();
            var page = new JObject { ["value"] = new JArray(all.Skip(skip).Take(top)) };
            if (skip + top < all.Count)
            {
                string next = authority + request.Url.AbsolutePath + "?$top=" + top + "&$skiptoken=" + (skip + top);
                page["@odata.nextLink"] = string.IsNullOrEmpty(search) ? next : next + "&$search=" + Uri.EscapeDataString(search);
            }

            return page;
        }

        private string TeamFile(string teamId)
        {
            string file = Path.Combine(root, "teams", Name(teamId), "team.json");
            if (!File.Exists(file))
                throw new Failure(404, "NotFound", "No team found with Group Id " + teamId);
            return file;
        }

        private string ChannelFile(string teamId, string channelId)
        {
            string file = Path.Combine(root, "teams", Name(teamId), "channels", Name(channelId) + ".json");
            if (!File.Exists(file))
                throw new Failure(404, "NotFound", "Channel not found.");
            return file;
        }

        private string FullPath(string driveId, string path)
        {
            string folder = Path.Combine(root, "drives", Name(driveId));
            if (!Directory.Exists(folder) || path.Split('/').Any(x => x == ".."))
                throw new Failure(404, "itemNotFound", "The resource could not be found.");
            return path.Length == 0 ? folder : Path.Combine(folder, path.Replace('/', Path.DirectorySeparatorChar));
        }

        private string WebUrl(string authority, string driveId, string path)
        {
            return authority + prefix + "/sites/" + driveId + "/Shared Documents" + (path.Length == 0 ? string.Empty : "/" + path);
        }

        private static string Combine(string parent, string name)
        {
            return parent.Length == 0 ? name : parent + "/" + name;
        }

        private static string IdOf(string path)
        {
            return path.Length == 0 ? "root" : Convert.ToBase64String(Encoding.UTF8.GetBytes(path)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>The path in the drive of an item id of that drive.</summary>
        private static string ItemPath(string driveId, string id)
        {
            string path = id == "root" ? driveId + "/" : PathOf(id);
            if (!path.StartsWith(driveId + "/", StringComparison.Ordinal))
                throw new Failure(404, "itemNotFound", "The resource could not be found.");
            return path.Substring(driveId.Length + 1);
        }

        private static string PathOf(string id)
        {
            if (id == "root")
                return string.Empty;
            string b64 = id.Replace('-', '+').Replace('_', '/');
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(b64 + new string('=', (4 - b64.Length % 4) % 4)));
            }
            catch (FormatException)
            {
                throw new Failure(404, "itemNotFound", "The resource could not be found.");
            }
        }

        private static JObject Load(string file)
        {
            return JObject.Parse(File.ReadAllText(file));
        }
    }
}
