using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// General Commands Execute response
    /// </summary>
    internal class GeneralCommandsExecuteResponse : Response
    {
      
        /// <summary>
        /// Initializes a new instance of the GeneralCommandsExecute Response class
        /// </summary>
        public GeneralCommandsExecuteResponse() : base(1, "GeneralCommandsExecuteResponse")
        {   
        }
    }
}
