// Stands in for a ProjectWise datasource as the native client (dmscli.dll) reaches it: a folder on this machine.
// "server:name" is the folder <root>\server\name, where <root> is the PwDataFolder environment variable (default
// %LOCALAPPDATA%\ProjectWise\Datasources). The folder is the Documents tree: sub-folders are projects, files are
// documents. ".users" lists the users ("name:password"), ".applications" the applications ("id name .ext ..."; "*"
// marks the default), ".queries" the saved searches ("id name"), and ".catalog" keeps the ids given to folders and files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Pellenex.ProjectWise
{
    internal sealed class Entry
    {
        public bool IsProject;
        public int Id;
        public Guid Guid;
        public int Application;
        public string Name;
        /// <summary>Path under the datasource folder, '\'-separated.</summary>
        public string Path;

        public string Parent => Path.IndexOf('\\') >= 0 ? Path.Substring(0, Path.LastIndexOf('\\')) : string.Empty;
        public string FileName => Path.Substring(Path.LastIndexOf('\\') + 1);
    }

    internal sealed class Datasource
    {
        public readonly string Name;
        public int UserId;

        public Datasource(string name)
        {
            Name = name;
        }

        public string Folder => System.IO.Path.Combine(new[] { Root }.Concat(Name.Split(':')).ToArray());

        public static string Root => Environment.GetEnvironmentVariable("PwDataFolder")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProjectWise", "Datasources");

        public bool Exists => File.Exists(System.IO.Path.Combine(Folder, ".users"));

        public static IEnumerable<string> Names()
        {
            if (!Directory.Exists(Root))
                yield break;
            foreach (var server in Directory.GetDirectories(Root).OrderBy(d => d))
            {
                if (new Datasource(System.IO.Path.GetFileName(server)).Exists)
                    yield return System.IO.Path.GetFileName(server);
                foreach (var name in Directory.GetDirectories(server).OrderBy(d => d))
                    if (new Datasource(System.IO.Path.GetFileName(server) + ":" + System.IO.Path.GetFileName(name)).Exists)
                        yield return System.IO.Path.GetFileName(server) + ":" + System.IO.Path.GetFileName(name);
            }
        }

        IEnumerable<string[]> Lines(string file, char separator)
        {
            string path = System.IO.Path.Combine(Folder, file);
            return File.Exists(path)
                ? File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
                : Enumerable.Empty<string[]>();
        }

        /// <summary>The id of the user (its line number), or 0; a null password is a sign-in the client vouches for.</summary>
        public int FindUser(string user, string password)
        {
            var users = Lines(".users", ':').ToList();
            int index = users.FindIndex(u => string.Equals(u[0], user, StringComparison.OrdinalIgnoreCase)
                && (password == null || (u.Length > 1 ? u[1] : string.Empty) == password));
            return index + 1;
        }

        public int Application(string extension)
        {
            var application = Lines(".applications", ' ').FirstOrDefault(a => a.Skip(2).Contains(extension, StringComparer.OrdinalIgnoreCase));
            return application == null ? 0 : int.Parse(application[0], CultureInfo.InvariantCulture);
        }

        public IEnumerable<KeyValuePair<int, string>> Queries()
        {
            return Lines(".queries", ' ').Select(q => new KeyValuePair<int, string>(int.Parse(q[0], CultureInfo.InvariantCulture), string.Join(" ", q.Skip(1))));
        }

        public string FullPath(Entry entry) => System.IO.Path.Combine(new[] { Folder }.Concat(entry.Path.Split('\\')).ToArray());

        string Catalog => System.IO.Path.Combine(Folder, ".catalog");

        /// <summary>The folders and files there are now, each with the id it was first given.</summary>
        public List<Entry> Entries()
        {
            var known = File.Exists(Catalog) ? File.ReadAllLines(Catalog).Select(Parse).ToList() : new List<Entry>();
            var byPath = new HashSet<string>(known.Select(e => (e.IsProject ? "P" : "D") + e.Path), StringComparer.OrdinalIgnoreCase);
            int next = known.Count == 0 ? 1 : known.Max(e => e.Id) + 1;
            var added = new List<Entry>();
            foreach (var item in Directory.EnumerateFileSystemEntries(Folder, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
            {
                string relative = item.Substring(Folder.Length).TrimStart(System.IO.Path.DirectorySeparatorChar).Replace(System.IO.Path.DirectorySeparatorChar, '\\');
                bool isProject = Directory.Exists(item);
                // Hidden names are the datasource's own files; documents live in projects, not at the top.
                if (relative.Split('\\').Any(s => s.StartsWith(".")) || (!isProject && relative.IndexOf('\\') < 0)
                    || !byPath.Add((isProject ? "P" : "D") + relative))
                    continue;
                added.Add(new Entry { IsProject = isProject, Id = next++, Guid = Guid.NewGuid(), Path = relative, Name = System.IO.Path.GetFileName(item),
                    Application = isProject ? 0 : DefaultApplication(System.IO.Path.GetExtension(item)) });
            }
            if (added.Count > 0)
                File.AppendAllLines(Catalog, added.Select(Format));
            return known.Concat(added).Where(e => e.IsProject ? Directory.Exists(FullPath(e)) : File.Exists(FullPath(e))).ToList();
        }

        public int DefaultApplication(string extension)
        {
            int application = Application(extension);
            return application != 0 ? application : Application("*");
        }

        public Entry Add(string relative, string name, int application)
        {
            Entries();
            var entry = new Entry { Id = File.ReadAllLines(Catalog).Select(Parse).Max(e => e.Id) + 1, Guid = Guid.NewGuid(), Path = relative, Name = name, Application = application };
            File.AppendAllLines(Catalog, new[] { Format(entry) });
            return entry;
        }

        public void Remove(Entry entry)
        {
            File.WriteAllLines(Catalog, File.ReadAllLines(Catalog).Where(l => Parse(l).Id != entry.Id));
        }

        static Entry Parse(string line)
        {
            var f = line.Split('\t');
            return new Entry { IsProject = f[0] == "P", Id = int.Parse(f[1], CultureInfo.InvariantCulture), Guid = new Guid(f[2]),
                Application = int.Parse(f[3], CultureInfo.InvariantCulture), Name = f[4], Path = f[5] };
        }

        static string Format(Entry e) => string.Join("\t", e.IsProject ? "P" : "D", e.Id.ToString(CultureInfo.InvariantCulture), e.Guid.ToString(),
            e.Application.ToString(CultureInfo.InvariantCulture), e.Name, e.Path);
    }
}
