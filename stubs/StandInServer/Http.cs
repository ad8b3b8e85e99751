// Part of the stand-in server (not the product): form and JSON helpers the API services share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    internal static class Http
    {
        internal static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                foreach (string pair in reader.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
                }
            }

            return form;
        }

        internal static string Value(Dictionary<string, string> form, string name)
        {
            return form.TryGetValue(name, out string value) ? value : null;
        }

        internal static void Write(HttpListenerContext context, JToken body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The numeric ids a service has handed out, kept in its folder's ".ids" (id, tab, path relative to the folder).
        /// </summary>
        internal static Dictionary<long, string> Ids(string root)
        {
            string file = Path.Combine(root, ".ids");
            return File.Exists(file)
                ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(l => long.Parse(l[0]), l => l[1])
                : new Dictionary<long, string>();
        }

        /// <summary>
        /// The id of a path under the folder, handed out on first sight (the first one is firstId).
        /// </summary>
        internal static long IdOf(string root, string path, long firstId)
        {
            string relative = path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);
            var ids = Ids(root);
            foreach (var pair in ids)
            {
                if (pair.Value == relative)
                {
                    return pair.Key;
                }
            }

            long id = ids.Count == 0 ? firstId : ids.Keys.Max() + 1;
            File.AppendAllText(Path.Combine(root, ".ids"), id + "\t" + relative + "\n");
            return id;
        }
    }
}
