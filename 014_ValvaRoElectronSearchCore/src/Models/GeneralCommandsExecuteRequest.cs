using Cyredor.Search;
using MmSearch;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// General Commands Execute request
    /// </summary>
    internal class GeneralCommandsExecuteRequest : Request
    {

        /// <summary>
        /// Gets and sets the command
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public GeneralCommandsExecuteRequestCommand Command { get; set; }

        /// <summary>
        /// Initializes a new instance of the GeneralCommandsExecute Request class
        /// </summary>
        public GeneralCommandsExecuteRequest()
        { 
        }
    }

    /// <summary>
    /// Command object within GeneralCommandsExecute request
    /// </summary>
    public class GeneralCommandsExecuteRequestCommand
    {
        /// <summary>
        /// Gets or sets the command code
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeneralCommandCode Code { get; set; }
        
        /// <summary>
        /// Gets or sets the command parameter (optional)
        /// </summary>
        public string Parameter { get; set; }
    }
}
