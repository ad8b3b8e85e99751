using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class EnumAttributes
    {
        /// <summary>
        /// Returns the enum's Description attribute text if present, otherwise the member name, so
        /// an undecorated value still yields a usable string.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            // GetField returns null for a value that is not a named member, such as a combined or
            // out-of-range value, so this line would then throw.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
    }

    /// <summary>
    /// A named group of filing locations that all share one protocol.
    /// </summary>
    public class Collection
    {
        /// <summary>
        /// Gets or sets the list of Locations for this specific Collections
        /// </summary>
        public List<Location> Locations { get; set; }

        /// <summary>
        /// Gets or sets the display name of the Collection in this particular Client, and is what will be visible to the Client's User
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the protocol of all of the Locations within this Collection
        /// </summary>
        public Protocol Protocol { get; set; }

        /// <summary>
        /// Gets or sets whether this collection is search only.
        /// </summary>
        public bool IsSearchOnly { get; set; }

        /// <summary>
        /// Gets or sets whether this collection is unloaded i.e is an entry but does not contain any locations
        /// </summary>
        public bool IsUnloaded { get; set; }

        /// <summary>
        /// Gets or sets whether all sub-collections and locations have been retrieved
        /// </summary>
        public bool HasIncompleteResults { get; set; }

        /// <summary>
        /// Locations starts empty so callers can add to it or replace it without a null check.
        /// </summary>
        public Collection(string name, Protocol protocol, bool isSearchOnly = false, bool isUnloaded = false)
        {
            Name = name;
            Protocol = protocol;
            Locations = new List<Location>();
            IsSearchOnly = isSearchOnly;
            IsUnloaded = isUnloaded;
        }

        /// <summary>
        /// Gets the favorite location json data.
        /// </summary>
        /// <returns>Returns resulting json</returns>
        public string GetJsonData()
        {
            // The timestamp is taken at call time, so two calls for the same collection give
            // different JSON.
            JObject locationsJson = new JObject
            {
                {"protocol", EnumAttributes.GetDescription(Protocol)},
                {"name", Name},
                {"time", DateTime.UtcNow}
            };

            return locationsJson.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// A single filing location; Path carries a protocol prefix such as "SharePoint:" that later
    /// code strips or parses.
    /// </summary>
    public class Location
    {
        /// <summary>
        /// Gets or sets the ID of the location.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the location is in an unloaded project
        /// </summary>
        public bool? Unloaded { get; set; }

        public AdditionalData AdditionalData { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Location"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibUrl">The document lib URL.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <param name="id">The ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="path">The path.</param>
        public Location(string siteUrl, string docLibUrl, string folderUrl, string id, string description, string path)
        {
            InitialiseValues(siteUrl, docLibUrl, folderUrl, id, description, path);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Location"/> class.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="path">The path.</param>
        /// <param name="protocol">Protocol</param>
        public Location(string id, string description, string path, Protocol protocol)
        {
            InitialiseValues(id, description, path, protocol);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Location"/> class.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="path">The path.</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="unloaded">True if the location is in an unloaded project</param>
        public Location(string id, string description, string path, Protocol protocol, bool? unloaded)
        {
            // Set before InitialiseValues runs; that method never touches Unloaded, so the order
            // does not change the result.
            this.Unloaded = unloaded;
            InitialiseValues (id, description, path, protocol);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Location"></see> class.
        /// </summary>
        /// <param name="targetLocationData">The target location data.</param>
        /// <param name="protocol">The protocol.</param>
        public Location(TargetLocationData targetLocationData, Protocol protocol)
        {
            // Non-SharePoint data goes through the protocol switch; SharePoint data needs the
            // site, library and folder URLs from AdditionalData.
            if (protocol != Protocol.SharePoint)
            {
                InitialiseValues(targetLocationData.ID, targetLocationData.Description, targetLocationData.Path, protocol);
                return;
            }

            // The cast gives null if AdditionalData is not SharePointData, and the next line then
            // throws.
            SharePointData sharePointData = targetLocationData.AdditionalData as SharePointData;
            InitialiseValues(sharePointData.SiteUrl, sharePointData.DocLibUrl, sharePointData.FolderUrl, targetLocationData.ID, targetLocationData.Description, targetLocationData.Path);
        }

        /// <summary>
        /// Initialises the values.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibUrl">The document lib URL.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <param name="id">The ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="path">The path.</param>
        private void InitialiseValues(string siteUrl, string docLibUrl, string folderUrl, string id, string description, string path)
        {
            AdditionalData = new SharePointData
            {
                SiteUrl = siteUrl,
                DocLibUrl = docLibUrl,
                FolderUrl = folderUrl
            };

            ID = id;
            Description = description;
            // This overload always prefixes "SharePoint:", whatever the location actually is.
            Path = "SharePoint:" + path;
        }

        /// <summary>
        /// Initialises the values.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="path">The path.</param>
        /// <param name="protocol">The protocol.</param>
        private void InitialiseValues(string id, string description, string path, Protocol protocol)
        {
            ID = id;
            Description = description;

            // Teams, OneDrive and SharePointV2 share the "SharePoint:" prefix. FileSystem,
            // CyredorPDE and Projectwise keep the raw path. Any other protocol gets
            // "NotImplementedProtocol:".
            switch (protocol)
            {
                default:
                    Path = "NotImplementedProtocol:" + path;
                    break;
                case Protocol.Teams:
                case Protocol.SharePoint:
                case Protocol.OneDrive:
                case Protocol.SharePointV2:
                    Path = "SharePoint:" + path;
                    break;
                case Protocol.Synergy:
                    Path = "Synergy:" + path;
                    break;
                case Protocol.ViewPoint:
                    Path = "ViewPoint:" + path;
                    break;
                case Protocol.Procore:
                    Path = "Procore:" + path;
                    break;
                case Protocol.Quatator:
                    Path = "Quatator:" + path;
                    break;
                case Protocol.Huddle:
                    Path = "Huddle:" + path;
                    break;
                case Protocol.FileSystem:
                case Protocol.CyredorPDE:
                case Protocol.Projectwise:
                    Path = path;
                    break;
            }
        }

        /// <summary>
        /// Needs SharePointData with an absolute DocLibUrl; a missing folder gives "" in the JSON.
        /// </summary>
        public string GetSharePointJsonPath()
        {
            var data = AdditionalData as SharePointData;

            string folder = null;

            if (!string.IsNullOrWhiteSpace(data.FolderUrl))
            {
                // FolderUrl is expected to start with DocLibUrl. For example, a library ".../Docs"
                // and a folder ".../Docs/A/B" give the folder "A/B".
                folder = data.FolderUrl.Substring(data.DocLibUrl.Length).Trim(new[] { '/' });
            }

            // Only the path part of the library URL goes into library_urn; the scheme and host are
            // dropped.
            string docLibUrn = new Uri(data.DocLibUrl).AbsolutePath;

            JObject teamsJson = new JObject
            {
                { "site", data.SiteUrl },
                { "library_urn", docLibUrn },
                { "folder", folder == null ? "" : folder }
            };

            return "Json:" + teamsJson.ToString(Formatting.None);
        }

        /// <summary>
        /// Splits the path on its slashes and needs at least six of them, or the index lookups
        /// throw.
        /// </summary>
        public string GetTeamsJsonPath()
        {
            // 11 is the length of "SharePoint:", so this removes the prefix.
            string pathWithoutSharePoint = Path.Substring(11);
            List<int> slashIndices = new List<int>();
            int index = pathWithoutSharePoint.IndexOf('/');

            while (index > -1)
            {
                slashIndices.Add(index);
                index = pathWithoutSharePoint.IndexOf('/', index + 1);
            }

            string site = pathWithoutSharePoint.Substring(0, slashIndices[4]);
            // The library runs from the third slash up to the sixth slash, starting with the slash
            // itself.
            string libraryUrn = pathWithoutSharePoint.Substring(slashIndices[2], pathWithoutSharePoint.Length - (slashIndices[2] + (pathWithoutSharePoint.Length - slashIndices[5])));
            // The folder is everything after the sixth slash, including any deeper subfolders.
            string folder = pathWithoutSharePoint.Substring(slashIndices[5] + 1);

            JObject teamsJson = new JObject
            {
                { "site", site },
                { "library_urn", libraryUrn },
                { "folder", folder }
            };

            return "Json:" + teamsJson.ToString(Formatting.None);
        }
    }
}
