using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents a documents commands execute response.
    /// </summary>
    internal class DocumentsCommandsExecuteResponse : HandleResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsCommandsExecuteResponse"/> class.				
        /// </summary>
        /// <param name="handle">The handle.</param>
        public DocumentsCommandsExecuteResponse(string handle)
            : base(1, "DocumentsCommandsExecuteResponse", handle)
        {
        }
    }
}
