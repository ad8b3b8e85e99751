/*
 * Defines the JSON shapes for one data source's users, groups and access lists, and for
 * per-location permissions. UserCache flattens ProjectWise member lists into ID lists by member
 * type. Permissions, EntityAccess and ProjectWiseLocationWithAccess describe folder and document
 * security. Single-letter keys are used throughout, and Permissions and location entries leave
 * empty or null parts out of the output.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Pellenex.ProjectWise;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    /// <summary>
    /// The parameterless constructor lets Json.NET create the object on load, and the JsonProperty
    /// attributes let it fill the private setters.
    /// </summary>
    internal class User
    {
        public User() {}

        public User(int id, string identity)
        {
            ID = id;
            Identity = identity;
        }

        [JsonProperty("i")] public int ID { get; private set; }

        [JsonProperty("x")] public string Identity { get; private set; }
    }

    /// <summary>
    /// One-letter keys, and omitting empty lists and a null Everyone, keep each stored permission
    /// set small.
    /// </summary>
    /// <summary>
    /// The users, groups and access lists of one ProjectWise data source, as written to
    /// UserCache.json and loaded into the security database.
    /// </summary>
    internal class UserCache
    {
        public UserCache() { }

        public UserCache(string dataSource)
        {
            DataSource = dataSource;
        }

        [JsonProperty("name")] public string DataSource { get; private set; }

        /// <summary>
        /// These three lists always serialize, written as [] when empty, unlike the lists in
        /// Permissions.
        /// </summary>
        [JsonProperty("users")] public List<User> Users { get; private set; } = new List<User>();

        [JsonProperty("groups")] public List<Group> Groups { get; private set; } = new List<Group>();

        [JsonProperty("accessLists")] public List<AccessList> AccessLists { get; private set; } = new List<AccessList>();

        public void AddUsersData(int id, string identity)
        {
            Users.Add(new User(id, identity));
        }

        /// <summary>
        /// Only User members are kept, as their IDs, and members of any other type are left out.
        /// </summary>
        public void AddGroupsData(int id, string name, List<PwDotNet.ProjectWiseMember> members)
        {
            Groups.Add(new Group(id, name, members.Where(m => m.Type == PwDotNet.MemberType.User).Select(m => m.ID).ToList()));
        }

        public void AddAccessListsData(int id, string name, List<PwDotNet.ProjectWiseMember> members)
        {
            // Members are split by type into three ID lists, so [User 5, Group 7, UserList 9]
            // gives users [5], groups [7] and accessLists [9]. A type with no members gives an
            // empty list, and members of other types are dropped.
            AccessLists.Add(new AccessList(id, name,
                members.Where(m => m.Type == PwDotNet.MemberType.User).Select(m => m.ID).ToList(),
                members.Where(m => m.Type == PwDotNet.MemberType.Group).Select(m => m.ID).ToList(),
                members.Where(m => m.Type == PwDotNet.MemberType.UserList).Select(m => m.ID).ToList()));
        }
    }

    internal class Group
    {
        public Group() { }

        public Group(int id, string name, List<int> users)
        {
            ID = id;
            Name = name;
            Users = users;
        }

        [JsonProperty("i")] public int ID { get; private set; }

        [JsonProperty("n")] public string Name { get; private set; }

        [JsonProperty("u")] public List<int> Users { get; private set; }
    }

    /// <summary>
    /// An access list can contain users, groups and other access lists, each held as an ID list
    /// filled by AddAccessListsData.
    /// </summary>
    internal class AccessList
    {
        public AccessList() { }

        public AccessList(int id, string name, List<int> users, List<int> groups, List<int> accessLists)
        {
            ID = id;
            Name = name;
            Users = users;
            Groups = groups;
            AccessLists = accessLists;
        }

        [JsonProperty("i")] public int ID { get; private set; }

        [JsonProperty("n")] public string Name { get; private set; }

        [JsonProperty("u")] public List<int> Users { get; private set; }

        [JsonProperty("g")] public List<int> Groups { get; private set; }

        [JsonProperty("a")] public List<int> AccessLists { get; private set; }
    }

    public class Permissions
    {
        [JsonProperty("u", NullValueHandling = NullValueHandling.Ignore)]
        public List<EntityAccess> Users { get; set; } = new List<EntityAccess>();

        [JsonProperty("g", NullValueHandling = NullValueHandling.Ignore)]
        public List<EntityAccess> Groups { get; set; } = new List<EntityAccess>();

        [JsonProperty("a", NullValueHandling = NullValueHandling.Ignore)]
        public List<EntityAccess> AccessLists { get; set; } = new List<EntityAccess>();

        public Permissions() { }

        /// <summary>
        /// An empty list argument is not stored, so the property keeps its own default empty list.
        /// A non-empty list is stored as the same instance the caller passed. A null list argument
        /// throws on Count.
        /// </summary>
        public Permissions(EntityAccess everyone, List<EntityAccess> users, List<EntityAccess> groups, List<EntityAccess> accessLists)
        {
            Everyone = everyone;
            if (users.Count > 0)
            {
                Users = users;
            }
            if (groups.Count > 0)
            {
                Groups = groups;
            }
            if (accessLists.Count > 0)
            {
                AccessLists = accessLists;
            }
        }

        [JsonProperty("e", NullValueHandling = NullValueHandling.Ignore)]
        public EntityAccess Everyone { get; set; }

        /// <summary>
        /// Json.NET calls ShouldSerialize methods by naming convention. With these methods, empty
        /// lists and a null Everyone are left out, so a set with only Everyone is written as
        /// {"e":{"i":1,"m":3}}.
        /// </summary>
        public bool ShouldSerializeEveryone()
        {
            return Everyone != null;
        }

        public bool ShouldSerializeUsers()
        {
            return Users.Count > 0;
        }

        public bool ShouldSerializeGroups()
        {
            return Groups.Count > 0;
        }

        public bool ShouldSerializeAccessLists()
        {
            return AccessLists.Count > 0;
        }

        [JsonIgnore]
        public bool HasData
        {
            // Tests only whether each member is null, not whether its list is empty.
            get { return Users != null || Groups != null || AccessLists != null || Everyone != null; }
        }
    }

    public class ProjectWiseLocationWithAccess
    {
        [JsonProperty("i")] public string ID { get; set; }
        [JsonProperty("l")] public string Location { get; set; }
        [JsonProperty("d")] public string Description { get; set; }
        /// <summary>
        /// Null folder or document security is left out of the JSON rather than written as null.
        /// </summary>
        [JsonProperty("fs", NullValueHandling = NullValueHandling.Ignore)] public Permissions FolderSecurity { get; set; }
        [JsonProperty("ds", NullValueHandling = NullValueHandling.Ignore)] public Permissions DocumentSecurity { get; set; }
    }
}
