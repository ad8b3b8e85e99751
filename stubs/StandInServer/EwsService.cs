// Stands in for Exchange Web Services (the public folders and mailbox that EWS serves) under the
// prefix /ews. The stand-in EWS client (stubs/Microsoft.Exchange.WebServices) posts one JSON call per
// operation; folders are the folders below the service folder and items the .eml files in them.
// A folder's id is "f" and an item's "i", each followed by the hex of its UTF-8 path relative to the
// service folder (the root folder is "f", also named by the well-known "PublicFoldersRoot"). Calls
// need a non-empty Authorization header, else 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class EwsService
    {
        private readonly string root;

        public EwsService(string folder)
        {
            root = folder;
            Directory.CreateDirectory(folder);
        }

        public void Handle(HttpListenerContext context)
        {
            if (string.IsNullOrWhiteSpace(context.Request.Headers["Authorization"]))
            {
                context.Response.StatusCode = 401;
                return;
            }

            JObject call;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                call = JObject.Parse(reader.ReadToEnd());

            try
            {
                Http.Write(context, Answer(call));
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is FormatException)
            {
                context.Response.StatusCode = 404;
            }
        }

        private JObject Answer(JObject call)
        {
            switch ((string)call["op"])
            {
                case "GetFolder":
                    return FolderJson(FolderPath((string)call["folderId"]));
                case "FindFolders":
                    return new JObject { ["folders"] = new JArray(Directory.GetDirectories(FolderPath((string)call["folderId"])).OrderBy(d => d).Select(FolderJson)) };
                case "FindItems":
                    var items = Directory.GetFiles(FolderPath((string)call["folderId"]), "*.eml").OrderBy(f => f).ToList();
                    int offset = (int)call["offset"], size = (int)call["pageSize"];
                    var page = items.Skip(offset).Take(size).ToList();
                    return new JObject
                    {
                        ["items"] = new JArray(page.Select(f => ItemJson(f, false))),
                        ["moreAvailable"] = offset + page.Count < items.Count,
                        ["nextOffset"] = offset + page.Count,
                    };
                case "GetItem":
                    return ItemJson(ItemPath((string)call["itemId"]), true);
                case "ConvertId":
                    return new JObject { ["id"] = ToHex(Encoding.UTF8.GetBytes(Relative(ItemPath((string)call["id"])))) };
                case "SendItem":
                    string sent = Path.Combine(root, "Sent Items");
                    Directory.CreateDirectory(sent);
                    string text = "To: " + string.Join(", ", call["to"].Values<string>()) + "\r\nSubject: " + call["subject"] + "\r\nContent-Type: text/html\r\n\r\n" + call["body"];
                    string file = Path.Combine(sent, Guid.NewGuid().ToString("N") + ".eml");
                    File.WriteAllText(file, text);
                    return ItemJson(file, false);
                default:
                    throw new FormatException("unknown operation");
            }
        }

        private JObject FolderJson(string path)
        {
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);
            return new JObject { ["id"] = "f" + ToHex(Encoding.UTF8.GetBytes(Relative(path))), ["displayName"] = path == root ? "Public Folders" : Path.GetFileName(path) };
        }

        private JObject ItemJson(string file, bool content)
        {
            byte[] bytes = File.ReadAllBytes(file);
            Dictionary<string, string> headers = Headers(Encoding.UTF8.GetString(bytes));
            var item = new JObject
            {
                ["id"] = "i" + ToHex(Encoding.UTF8.GetBytes(Relative(file))),
                ["subject"] = headers.TryGetValue("Subject", out string subject) ? subject : string.Empty,
                ["displayTo"] = headers.TryGetValue("To", out string to) ? to : string.Empty,
                ["sender"] = headers.TryGetValue("From", out string from) ? from : string.Empty,
                ["dateTimeSent"] = File.GetLastWriteTimeUtc(file),
            };
            if (content)
                item["mime"] = Convert.ToBase64String(bytes);
            return item;
        }

        private static Dictionary<string, string> Headers(string text)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in text.Split('\n').Select(l => l.TrimEnd('\r')).TakeWhile(l => l.Length > 0))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !headers.ContainsKey(line.Substring(0, colon)))
                    headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        /// <summary>The content of an item, or null when there is no such item.</summary>
        internal byte[] ItemContent(string id)
        {
            try
            {
                return File.ReadAllBytes(ItemPath(id));
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is FormatException)
            {
                return null;
            }
        }

        private string FolderPath(string id)
        {
            if (id == "PublicFoldersRoot")
                return root;
            if (id == null || !id.StartsWith("f"))
                throw new FormatException("not a folder id");
            return Resolve(id.Substring(1));
        }

        private string ItemPath(string id)
        {
            if (id == null || !id.StartsWith("i"))
                throw new FormatException("not an item id");
            string path = Resolve(id.Substring(1));
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            return path;
        }

        private string Resolve(string hex)
        {
            string relative = Encoding.UTF8.GetString(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
            string full = Path.GetFullPath(Path.Combine(root, relative));
            if (!full.StartsWith(root, StringComparison.Ordinal))
                throw new FormatException("outside the service folder");
            return full;
        }

        private string Relative(string path)
        {
            return path.Length > root.Length ? path.Substring(root.Length + 1) : string.Empty;
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
