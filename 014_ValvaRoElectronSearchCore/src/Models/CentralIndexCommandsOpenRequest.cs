using Pellenex.ValvaRo.Indexer.Communication;
using MmSearch;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// CentralIndexCommands Open Database command request
    /// </summary>
    internal class CentralIndexCommandsOpenRequest : Request
    {
        /// <summary>
        /// Gets or sets the protocol to lookup a document
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Protocol { get; set; }
        
        /// <summary>
        /// Gets or sets the unique document identifier to lookup
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string DocumentLocation { get; set; }

        /// <summary>
        /// Initializes a new instance of the CentralIndexCommands Open Database command class
        /// </summary>
        public CentralIndexCommandsOpenRequest()
        {   
        }
    }
}
