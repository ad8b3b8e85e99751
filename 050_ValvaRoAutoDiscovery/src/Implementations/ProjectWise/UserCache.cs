using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    /// <summary>
    /// One-letter JSON keys keep the stored cache small.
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
        /// Empty lists are not stored, so the default empty lists stay; non-empty lists are kept as
        /// the caller's own instances.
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

        public bool ShouldSerializeEveryone()
        {
            return Everyone != null;
        }

        /// <summary>
        /// Each ShouldSerialize method omits its key when the list is empty or Everyone is null.
        /// </summary>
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
            // Checks for null only, so an empty list still counts as data.
            get { return Users != null || Groups != null || AccessLists != null || Everyone != null; }
        }
    }

    /// <summary>
    /// The fs and ds keys are left out when that permission set is null.
    /// </summary>
    public class ProjectWiseLocationWithAccess
    {
        [JsonProperty("i")] public string ID { get; set; }
        [JsonProperty("l")] public string Location { get; set; }
        [JsonProperty("d")] public string Description { get; set; }
        [JsonProperty("fs", NullValueHandling = NullValueHandling.Ignore)] public Permissions FolderSecurity { get; set; }
        [JsonProperty("ds", NullValueHandling = NullValueHandling.Ignore)] public Permissions DocumentSecurity { get; set; }
    }
}
