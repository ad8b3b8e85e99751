using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents the documents commands results request.
    /// </summary>
    internal class DocumentsCommandsResultsRequest : HandleRequest
    {
        /// <summary>
        /// Gets or sets the document ids.
        /// </summary>
        /// <value>
        /// The document ids.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public int[] DocumentIndices { get; set; }
    }
}
