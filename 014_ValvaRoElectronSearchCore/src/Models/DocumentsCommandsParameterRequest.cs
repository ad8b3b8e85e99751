using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents the documents commands parameters request.
    /// </summary>
    internal class DocumentsCommandsParameterRequest : HandleRequest
    {
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public DocumentsCommandsParameterRequestCommand Command { get; set; }

        /// <summary>
        /// Gets or sets the document ids.
        /// </summary>
        /// <value>
        /// The document ids.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public List<int> DocumentIndices { get; set; }
    }

    /// <summary>
    /// This class represents the documents commands parameter request command.
    /// </summary>
    public class DocumentsCommandsParameterRequestCommand
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DocumentsCommandCode Code { get; set; }
    }
}
