using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents the general commands results response.
    /// </summary>
    internal class GeneralCommandsResultsResponse : Response
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralCommandsResultsResponse"/> class.
        /// </summary>
        /// <param name="results">The results.</param>
        public GeneralCommandsResultsResponse(List<GeneralCommandsQueryResponseCommand> results)
            : base(1, "GeneralCommandsResultsResponse")

        {
            // Results is private, but its JsonProperty attribute still makes Newtonsoft write it.
            // It has no setter, so this constructor is the only place it gets a value. A null list
            // fails serialization because the property is marked Required.Always.
            this.Results = results;
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        /// <value>
        /// The results.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        private List<GeneralCommandsQueryResponseCommand> Results { get; }
    }

    /// <summary>
    /// This class represents the general commands result query response command.
    /// </summary>
    public class GeneralCommandsQueryResponseCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralCommandsQueryResponseCommand"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="canExecute">if set to <c>true</c> [can execute].</param>
        public GeneralCommandsQueryResponseCommand(GeneralCommandCode code, bool canExecute)
        {
            // Code is written as the enum member name by StringEnumConverter, so renaming a
            // GeneralCommandCode member changes the text the interface receives. Both values are
            // required in the JSON.
            this.Code = code;
            // CanExecute goes out alongside Code so the interface can list a command without
            // enabling it.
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
        public GeneralCommandCode Code { get; set; }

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
