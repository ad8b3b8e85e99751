// Stands in for the user, group and user-list calls of PwDotNet (the ProjectWise client API wrapper), on the
// datasource folders described in Datasource.cs: ".users" lines are "name:password[:identity]" (the identity
// defaults to the name), ".groups" lines "name:user,user", ".userlists" lines "name:u:user,g:group,l:list".
// Ids are line numbers, as for users.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pellenex.ProjectWise
{
    public partial class PwDotNet
    {
        public enum MemberType { User = 1, Group = 2, UserList = 3 }

        public class ProjectWiseMember
        {
            public ProjectWiseMember(MemberType type, int id)
            {
                Type = type;
                ID = id;
            }

            public MemberType Type { get; }
            public int ID { get; }
        }

        public class ProjectWiseUser
        {
            public ProjectWiseUser(int id, string name)
            {
                ID = id;
                Name = name;
            }

            public int ID { get; }
            public string Name { get; }
            public string Identity { get; set; }
        }

        public class ProjectWiseGroup
        {
            readonly List<ProjectWiseMember> members;

            internal ProjectWiseGroup(string name, List<ProjectWiseMember> members)
            {
                Name = name;
                this.members = members;
            }

            public string Name { get; }

            public List<ProjectWiseMember> GetMembersLite() => members.ToList();
        }

        static List<string[]> Rows(string file)
        {
            var datasource = Active();
            string path = datasource == null ? null : Path.Combine(datasource.Folder, file);
            return path != null && File.Exists(path)
                ? File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split(new[] { ':' }, 2)).ToList()
                : new List<string[]>();
        }

        static int IdOf(List<string[]> rows, string name) => rows.FindIndex(r => string.Equals(r[0], name, StringComparison.OrdinalIgnoreCase)) + 1;

        public static Dictionary<int, ProjectWiseUser> GetUsersById()
        {
            lock (sync)
            {
                var users = Rows(".users");
                return users.Select((u, i) => new ProjectWiseUser(i + 1, u[0])).ToDictionary(u => u.ID);
            }
        }

        /// <summary>The users keyed by their identity.</summary>
        public static Dictionary<string, ProjectWiseUser> GetActiveUsersByIdentityLite()
        {
            lock (sync)
            {
                var result = new Dictionary<string, ProjectWiseUser>(StringComparer.OrdinalIgnoreCase);
                var users = Rows(".users");
                for (int i = 0; i < users.Count; i++)
                {
                    string[] fields = users[i].Length > 1 ? users[i][1].Split(new[] { ':' }, 2) : new string[0];
                    var user = new ProjectWiseUser(i + 1, users[i][0]) { Identity = fields.Length > 1 ? fields[1] : users[i][0] };
                    result[user.Identity] = user;
                }

                return result;
            }
        }

        public static Dictionary<int, ProjectWiseGroup> GetGroupsByIdMedium()
        {
            lock (sync)
            {
                var users = Rows(".users");
                var groups = Rows(".groups");
                return groups.Select((g, i) => new KeyValuePair<int, ProjectWiseGroup>(i + 1, new ProjectWiseGroup(g[0],
                    Names(g).Select(n => new ProjectWiseMember(MemberType.User, IdOf(users, n))).Where(m => m.ID > 0).ToList())))
                    .ToDictionary(p => p.Key, p => p.Value);
            }
        }

        public static Dictionary<int, ProjectWiseGroup> GetUserListsByIdMedium()
        {
            lock (sync)
            {
                var rows = new Dictionary<string, List<string[]>> { { "u", Rows(".users") }, { "g", Rows(".groups") }, { "l", Rows(".userlists") } };
                var types = new Dictionary<string, MemberType> { { "u", MemberType.User }, { "g", MemberType.Group }, { "l", MemberType.UserList } };
                return rows["l"].Select((l, i) => new KeyValuePair<int, ProjectWiseGroup>(i + 1, new ProjectWiseGroup(l[0],
                    Names(l).Select(n => n.Split(new[] { ':' }, 2)).Where(n => n.Length == 2 && rows.ContainsKey(n[0]))
                        .Select(n => new ProjectWiseMember(types[n[0]], IdOf(rows[n[0]], n[1]))).Where(m => m.ID > 0).ToList())))
                    .ToDictionary(p => p.Key, p => p.Value);
            }
        }

        static IEnumerable<string> Names(string[] row) =>
            row.Length > 1 ? row[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()) : Enumerable.Empty<string>();
    }
}
