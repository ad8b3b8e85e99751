using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents the documents commands results response.
    /// </summary>
    internal class DocumentsCommandsResultsResponse : HandleResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsCommandsResultsResponse" /> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="results">The results.</param>       
        public DocumentsCommandsResultsResponse(string handle, List<DocumentsCommandsQueryResponseCommand> results)
            : base(1, "DocumentsCommandsResultsResponse", handle)
        {
            // Results is private and get-only, so only this constructor can fill it. Newtonsoft
            // writes it because of its JsonProperty attribute. Required.Always means a null list
            // fails serialization, while an empty list is written as an empty array.
            this.Results = results;
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        /// <value>
        /// The results.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        private List<DocumentsCommandsQueryResponseCommand> Results { get; }
    }

    /// <summary>
    /// This class represents the documents commands result query response command.
    /// </summary>
    public class DocumentsCommandsQueryResponseCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsCommandsQueryResponseCommand"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="canExecute">if set to <c>true</c> [can execute].</param>
        public DocumentsCommandsQueryResponseCommand(DocumentsCommandCode code, bool canExecute)
        {
            // Code is written as the enum member name rather than its number, because of
            // StringEnumConverter. Renaming a DocumentsCommandCode member therefore changes the
            // wire format.
            this.Code = code;
            // Each entry pairs a command with whether it can run, so a command is reported even
            // when it is currently unavailable.
            this.CanExecute = canExecute;
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DocumentsCommandCode Code { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [can execute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [can execute]; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public bool CanExecute { get; set; }
    }
}
