using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents the documents find request.
    /// </summary>
    internal class DocumentsFindRequest : HandleRequest
    {
        /// <summary>
        /// Gets or sets the document locations.
        /// </summary>
        /// <value>
        /// The document locations.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public List<DocumentsFindRequestDocumentLocation> DocumentLocations { get; set; }
    }

    /// <summary>
    /// All three members are Required.Always, so deserialization fails if any is absent or null.
    /// The separator comes from the request with each location, rather than being fixed on this
    /// side, because the separator used in Path can differ between locations.
    /// </summary>
    internal class DocumentsFindRequestDocumentLocation
    {
        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public string Protocol { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the folder separator.
        /// </summary>
        /// <value>
        /// The folder separator.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public string FolderSeparator { get; set; }
    }
}
