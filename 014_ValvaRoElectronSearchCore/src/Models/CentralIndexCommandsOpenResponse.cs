using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// CentralIndexCommands Open Database command response
    /// </summary>
    internal class CentralIndexCommandsOpenResponse : Response
    {
      
        /// <summary>
        /// Initializes a new instance of the CentralIndexCommands Open Database command class
        /// </summary>
        public CentralIndexCommandsOpenResponse() : base(1, "CentralIndexCommandOpenResponse")
        {   
        }
    }
}
