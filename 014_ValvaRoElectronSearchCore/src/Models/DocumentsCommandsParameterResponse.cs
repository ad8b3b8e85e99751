using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// This class represents a documents commands parameter response.
    /// </summary>
    internal class DocumentsCommandsParameterResponse : HandleResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsCommandsParameterResponse"/> class.				
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="handle">The handle.</param>
        public DocumentsCommandsParameterResponse(string handle, object parameter)
            : base(1, "DocumentsCommandsParameterResponse", handle)
        {
            // Required.Always makes Newtonsoft reject a null value, so the caller must pass a
            // non-null parameter. Any object shape is accepted, and it is serialized by its
            // runtime type.
            this.Parameter = parameter;
        }

        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        [JsonProperty(Required = Required.Always)]
        public object Parameter { get; set; }
    }
}
