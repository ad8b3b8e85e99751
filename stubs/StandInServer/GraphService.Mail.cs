// Part of the Microsoft Graph stand-in (see GraphService.cs): mailboxes with their folders and messages, and
// files written to a drive by path, in one PUT or through an upload session. A mailbox is the folder
// "mailboxes/<address>" ("me" for the signed-in user); its mail folders are the folders below it and its
// messages the .eml files in them, ids being paths as for drive items. A well-known folder name ("inbox",
// "sentitems") names the top folder whose name without spaces matches it. Upload sessions are kept in
// "uploads" until their last byte has come.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public partial class GraphService
    {
        /// <summary>Answers the mailbox, drive-path and upload-session calls; false for any other call.</summary>
        private bool MailboxesAndUploads(HttpListenerContext context, string[] p, string method, byte[] body)
        {
            string authority = context.Request.Url.GetLeftPart(UriPartial.Authority);
            int at = p[0] == "me" ? 1 : p[0] == "users" && p.Length > 2 ? 2 : -1;
            if (at > 0 && p[at] == "mailFolders" && method == "GET")
            {
                string mailbox = Path.Combine(root, "mailboxes", Name(at == 1 ? "me" : p[1]));
                string folder = p.Length > at + 1 ? MailFolder(mailbox, p[at + 1]) : mailbox;
                string rest = string.Join("/", p.Skip(at + 2));
                JToken result;
                if (p.Length == at + 1 || rest == "childFolders")
                    result = new JArray(Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d => MailFolderJson(mailbox, d)));
                else if (rest.Length == 0)
                    result = MailFolderJson(mailbox, folder);
                else if (rest == "messages")
                    result = new JArray(Directory.GetFiles(folder, "*.eml").OrderBy(f => f, StringComparer.Ordinal).Select(f => MessageJson(mailbox, f)));
                else
                    return false;

                var query = context.Request.QueryString;
                result = result is JArray list ? Page(new JArray(list.Select(x => Select((JObject)x, query["$select"]))), context.Request, authority) : Select((JObject)result, query["$select"]);
                Http.Write(context, result);
                return true;
            }

            Match byPath = Regex.Match(string.Join("/", p.Skip(2)), "^root:/(.+):/(content|createUploadSession)$");
            if (p[0] == "drives" && p.Length > 2 && byPath.Success)
            {
                string path = byPath.Groups[1].Value.Trim('/');
                string file = FullPath(p[1], path);
                if (byPath.Groups[2].Value == "createUploadSession" && method == "POST")
                {
                    string id = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(Path.Combine(root, "uploads"));
                    File.WriteAllText(Path.Combine(root, "uploads", id + ".json"), new JObject { ["drive"] = p[1], ["path"] = path }.ToString());
                    File.WriteAllBytes(Path.Combine(root, "uploads", id + ".bin"), new byte[0]);
                    Http.Write(context, new JObject { ["uploadUrl"] = authority + prefix + "/uploads/" + id, ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"), ["nextExpectedRanges"] = new JArray("0-") });
                }
                else if (method == "PUT")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, body);
                    context.Response.StatusCode = 201;
                    Http.Write(context, Item(authority, p[1], path));
                }
                else if (method == "GET" && File.Exists(file))
                {
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(File.ReadAllBytes(file), 0, (int)new FileInfo(file).Length);
                }
                else
                {
                    throw new Failure(404, "itemNotFound", "The resource could not be found.");
                }

                return true;
            }

            if (p[0] == "uploads" && p.Length == 2 && method == "PUT")
            {
                string session = Path.Combine(root, "uploads", Name(p[1]));
                if (!File.Exists(session + ".json"))
                    throw new Failure(404, "itemNotFound", "The upload session was not found.");
                Match range = Regex.Match(context.Request.Headers["Content-Range"] ?? string.Empty, @"^bytes (\d+)-(\d+)/(\d+)$");
                long received = new FileInfo(session + ".bin").Length;
                if (!range.Success || long.Parse(range.Groups[1].Value) != received || long.Parse(range.Groups[2].Value) - received + 1 != body.Length)
                    throw new Failure(416, "invalidRange", "The range does not continue the upload.");
                using (var stream = new FileStream(session + ".bin", FileMode.Append))
                    stream.Write(body, 0, body.Length);
                received += body.Length;
                if (received < long.Parse(range.Groups[3].Value))
                {
                    context.Response.StatusCode = 202;
                    Http.Write(context, new JObject { ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"), ["nextExpectedRanges"] = new JArray(received + "-") });
                    return true;
                }

                JObject target = Load(session + ".json");
                string file = FullPath((string)target["drive"], (string)target["path"]);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.Copy(session + ".bin", file, true);
                File.Delete(session + ".bin");
                File.Delete(session + ".json");
                context.Response.StatusCode = 201;
                Http.Write(context, Item(authority, (string)target["drive"], (string)target["path"]));
                return true;
            }

            return false;
        }

        /// <summary>The content of a message of a mailbox, or null when there is no such message.</summary>
        internal byte[] MessageContent(string address, string messageId)
        {
            lock (sync)
            {
                string file = Path.Combine(root, "mailboxes", Name(address), PathOf(messageId));
                return File.Exists(file) && !PathOf(messageId).Split('/').Contains("..") ? File.ReadAllBytes(file) : null;
            }
        }

        /// <summary>Stores a file in a folder of a site's library, as an upload to that library does.</summary>
        internal void FileToSite(string siteUrl, string library, string path, byte[] content)
        {
            lock (sync)
            {
                var site = new Uri(siteUrl);
                Upload(Site(site.Host + ":" + site.AbsolutePath, true), library, path, content);
            }
        }

        private string MailFolder(string mailbox, string id)
        {
            string folder = Directory.Exists(mailbox) ? Directory.GetDirectories(mailbox).FirstOrDefault(d => string.Equals(Path.GetFileName(d).Replace(" ", string.Empty), id, StringComparison.OrdinalIgnoreCase)) : null;
            folder = folder ?? Path.Combine(mailbox, PathOf(id));
            if (!Directory.Exists(folder) || PathOf(id).Split('/').Contains(".."))
                throw new Failure(404, "ErrorItemNotFound", "The specified object was not found in the store.");
            return folder;
        }

        private static string Relative(string mailbox, string path)
        {
            return path.Substring(mailbox.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        private static JObject MailFolderJson(string mailbox, string folder)
        {
            return new JObject
            {
                ["id"] = IdOf(Relative(mailbox, folder)),
                ["displayName"] = Path.GetFileName(folder),
                ["childFolderCount"] = Directory.GetDirectories(folder).Length,
                ["totalItemCount"] = Directory.GetFiles(folder, "*.eml").Length,
            };
        }

        private static JObject MessageJson(string mailbox, string file)
        {
            var message = new JObject { ["id"] = IdOf(Relative(mailbox, file)), ["parentFolderId"] = IdOf(Relative(mailbox, Path.GetDirectoryName(file))) };
            foreach (string line in File.ReadAllText(file, Encoding.UTF8).Split('\n').Select(l => l.TrimEnd('\r')).TakeWhile(l => l.Length > 0))
            {
                if (line.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))
                    message["subject"] = line.Substring(8).Trim();
                else if (line.StartsWith("From:", StringComparison.OrdinalIgnoreCase))
                    message["from"] = new JObject { ["emailAddress"] = new JObject { ["name"] = line.Substring(5).Trim() } };
            }

            return message;
        }
    }
}
