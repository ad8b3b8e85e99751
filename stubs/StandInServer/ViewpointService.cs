// Stands in for the ViewPoint For Projects (4Projects) API services: folders are directories below the service
// folder (the top ones are enterprises), documents are files in them, each document's description, status and
// owner sit in a ".vp" folder beside it. Ids are derived from the relative path. Tokens are accepted when listed
// in ".users" (token, name, organisation, job title, tab separated); ".statuses" lists the status names, the
// first being every folder's default. Queries: "select <columns> from enterprise|document [where NAME|ModifiedOnOrAfter="<value>"]".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class ViewpointService
    {
        private static readonly Guid Root = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
        private readonly string folder;
        private readonly string prefix;
        private readonly object sync = new object();

        public ViewpointService(string folder, string prefix)
        {
            this.folder = folder;
            this.prefix = prefix;
            Directory.CreateDirectory(folder);
        }

        private class Failure : Exception
        {
            public Failure(int status, int number, string message) : base(message) { Status = status; Number = number; }

            public int Status { get; }

            public int Number { get; }
        }

        public void Handle(HttpListenerContext context)
        {
            try
            {
                lock (sync)
                {
                    var user = User(context.Request.Headers["Authorization"]);
                    string call = context.Request.Url.AbsolutePath.Substring(prefix.Length).Trim('/');
                    byte[] body;
                    using (var memory = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(memory);
                        body = memory.ToArray();
                    }

                    if (call.StartsWith("Document/File/", StringComparison.OrdinalIgnoreCase))
                    {
                        string file = Find(new Guid(call.Split('/')[2]), false);
                        if (context.Request.HttpMethod == "PUT")
                            File.WriteAllBytes(file, body);
                        else
                            Write(context, File.ReadAllBytes(file));
                        return;
                    }

                    var request = body.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();
                    Write(context, Encoding.UTF8.GetBytes(Call(call, request, user).ToString()));
                }
            }
            catch (Failure ex)
            {
                context.Response.StatusCode = ex.Status;
                Write(context, Encoding.UTF8.GetBytes(new JObject { ["Number"] = ex.Number, ["Message"] = ex.Message }.ToString()));
            }
        }

        private JToken Call(string call, JObject request, JObject user)
        {
            switch (call.ToLowerInvariant())
            {
                case "querylist/search":
                    return Search((string)request["SearchString"], Find((Guid)request["SearchContext"], true), (bool)request["RecursiveSearch"]);
                case "querylist/retrievetree":
                    return new JObject { ["Rows"] = new JArray(Directory.GetDirectories(Find((Guid)request["ContextID"], true)).Where(Visible)
                        .Select(d => Row(new[] { "ID", "Name" }, d, true))) };
                case "sts/profile":
                    return user;
                case "container/get":
                    Find((Guid)request["ID"], true);
                    return new JObject { ["DefaultStatus"] = Statuses().FirstOrDefault() };
                case "document/get":
                    return Document(Find((Guid)request["ID"], false));
                case "document/save":
                    return Save(request);
                case "document/delete":
                    string file = Find((Guid)request["ID"], false);
                    File.Delete(file);
                    File.Delete(Meta(file));
                    return new JObject();
                default:
                    throw new Failure(404, 404, "No operation " + call);
            }
        }

        private JObject User(string token)
        {
            string users = Path.Combine(folder, ".users");
            var line = File.Exists(users) ? File.ReadAllLines(users).Select(l => l.Split('\t')).FirstOrDefault(l => l.Length == 4 && l[0] == token && token.Length > 0) : null;
            if (line == null)
                throw new Failure(401, 4004, "The session token is not valid");
            return new JObject { ["ID"] = Id("u:" + line[0]), ["Name"] = line[1], ["Organisation"] = line[2], ["JobTitle"] = line[3], ["ProfileName"] = line[1] };
        }

        private JObject Search(string query, string context, bool recursive)
        {
            var match = Regex.Match(query, "^select (.+?) from (enterprise|document)(?: where (\\w+)=\"(.*)\")?$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new Failure(400, 400, "Query not understood: " + query);
            var columns = match.Groups[1].Value.Split(',').Select(c => c.Trim()).ToArray();
            string condition = match.Groups[3].Value.ToLowerInvariant(), value = match.Groups[4].Value;
            IEnumerable<string> items;
            if (match.Groups[2].Value.ToLowerInvariant() == "enterprise")
                items = Directory.GetDirectories(folder).Where(Visible);
            else
                items = Directory.GetFiles(context, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                    .Where(f => Visible(f) && !Path.GetDirectoryName(f).Split(Path.DirectorySeparatorChar).Contains(".vp"))
                    .Where(f => condition == "" ||
                        (condition == "name" && string.Equals(Path.GetFileName(f), value, StringComparison.OrdinalIgnoreCase)) ||
                        (condition == "modifiedonorafter" && File.GetLastWriteTimeUtc(f) >= DateTime.Parse(value).ToUniversalTime()));
            return new JObject { ["Rows"] = new JArray(items.Select(i => Row(columns, i, Directory.Exists(i)))) };
        }

        private JArray Row(string[] columns, string item, bool container)
        {
            var row = new JArray();
            foreach (var column in columns)
            {
                string name, value;
                switch (column.ToLowerInvariant())
                {
                    case "id": name = "ID"; value = Id((container ? "c:" : "d:") + Relative(item)).ToString(); break;
                    case "name": name = "Name"; value = Path.GetFileName(item); break;
                    case "size": name = "Size"; value = container ? "0" : new FileInfo(item).Length.ToString(); break;
                    case "fullpath": name = "FullPath"; value = Relative(item); break;
                    case "datemodified": name = "DateModified"; value = File.GetLastWriteTimeUtc(item).ToString("o"); break;
                    default: throw new Failure(400, 400, "Unknown column " + column);
                }
                row.Add(new JObject { ["Name"] = name, ["Value"] = value });
            }
            return row;
        }

        private JObject Save(JObject document)
        {
            string file;
            if ((Guid)document["ID"] == Guid.Empty)
            {
                file = Path.Combine(Find((Guid)document["ParentID"], true), Path.GetFileName((string)document["Name"]));
                if (File.Exists(file))
                    throw new Failure(409, 409, "A document named " + document["Name"] + " already exists");
                File.WriteAllBytes(file, new byte[0]);
            }
            else
                file = Find((Guid)document["ID"], false);

            var status = document["Revisions"]?.FirstOrDefault()?["Status"];
            Directory.CreateDirectory(Path.GetDirectoryName(Meta(file)));
            File.WriteAllText(Meta(file), new JObject
            {
                ["Description"] = document["Description"],
                ["Owner"] = document["Owner"],
                ["CreatedBy"] = document["CreatedBy"],
                ["Status"] = status != null && status.Type == JTokenType.Object ? Statuses().FirstOrDefault(s => (string)s["Name"] == (string)status["Name"]) : null,
            }.ToString());
            return Document(file);
        }

        private JObject Document(string file)
        {
            var meta = File.Exists(Meta(file)) ? JObject.Parse(File.ReadAllText(Meta(file))) : new JObject();
            var revision = Id("r:" + Relative(file));
            return new JObject
            {
                ["ID"] = Id("d:" + Relative(file)),
                ["ParentID"] = Id("c:" + Relative(Path.GetDirectoryName(file))),
                ["Name"] = Path.GetFileName(file),
                ["Description"] = meta["Description"],
                ["Owner"] = meta["Owner"],
                ["CreatedBy"] = meta["CreatedBy"],
                ["CurrentRevisionID"] = revision,
                ["Revisions"] = new JArray(new JObject { ["ID"] = revision, ["Status"] = meta["Status"], ["AvailableStatuses"] = new JArray(Statuses()) }),
            };
        }

        private IEnumerable<JObject> Statuses()
        {
            string statuses = Path.Combine(folder, ".statuses");
            return (File.Exists(statuses) ? File.ReadAllLines(statuses) : new string[0]).Where(s => s.Length > 0)
                .Select(s => new JObject { ["ContextID"] = Root, ["ID"] = Id("s:" + s), ["Name"] = s, ["Description"] = s, ["FullPath"] = s });
        }

        private string Find(Guid id, bool container)
        {
            if (container && id == Root)
                return folder;
            var found = (container ? Directory.GetDirectories(folder, "*", SearchOption.AllDirectories) : Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                .FirstOrDefault(p => Id((container ? "c:" : "d:") + Relative(p)) == id);
            if (found == null)
                throw new Failure(404, 404, "No " + (container ? "folder" : "document") + " with id " + id);
            return found;
        }

        private static bool Visible(string path)
        {
            return !Path.GetFileName(path).StartsWith(".");
        }

        private static string Meta(string file)
        {
            return Path.Combine(Path.GetDirectoryName(file), ".vp", Path.GetFileName(file) + ".json");
        }

        private string Relative(string path)
        {
            return path.Substring(folder.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        private static Guid Id(string key)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key.ToLowerInvariant())));
        }

        private static void Write(HttpListenerContext context, byte[] data)
        {
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
