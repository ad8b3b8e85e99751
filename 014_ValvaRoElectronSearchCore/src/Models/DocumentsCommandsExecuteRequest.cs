using System.Collections.Generic;
using Pellenex.ValvaRo.Indexer.Communication;
using MmSearch;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// Document Commands request
    /// </summary>
    internal class DocumentsCommandsExecuteRequest : HandleRequest
    {

        /// <summary>
        /// Gets or sets the document indices to execute the command on
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public List<int> DocumentIndices { get; set; }

        /// <summary>
        /// Gets or sets the command to execute
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public DocumentsCommandsExecuteRequestCommand Command { get; set; }

        /// <summary>
        /// Initializes a new instance of the DocumentsCommandsExecute Request class
        /// </summary>
        public DocumentsCommandsExecuteRequest() : base()
        {
        }
    }

    /// <summary>
    /// Command object within DocumentsCommandsExecute request
    /// </summary>
    public class DocumentsCommandsExecuteRequestCommand
    {
        /// <summary>
        /// Gets or sets the command code
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DocumentsCommandCode Code { get; set; }

        /// <summary>
        /// Gets or sets the command parameter (optional)
        /// </summary>
        public string Parameter { get; set; }
    }
}
