using System.Collections.Generic;
using MmSearch;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// Document Categories Results response
    /// </summary>
    internal class DocumentsCategoriesResultsResponse : Response
    {

        /// <summary>
        /// Gets and sets the categories
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public List<string> Categories { get; set; }

        /// <summary>
        /// Initializes a new instance of the DocumentsCategoriesResults Response class
        /// </summary>
        public DocumentsCategoriesResultsResponse(
            List<string> categories) : base(1, "DocumentsCategoriesResultsResponse")
        {
            // Categories is marked Required.Always, so serializing this response with a null list
            // throws. An empty list is accepted.
            this.Categories = categories;
        }
    }
}
