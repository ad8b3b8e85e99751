using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
    /// <summary>
    /// Document Categories Results request
    /// </summary>
    internal class DocumentsCategoriesResultsRequest : Request
    {

        /// <summary>
        /// Initializes a new instance of the DocumentsCategoriesResults Request class
        /// </summary>
        public DocumentsCategoriesResultsRequest()
        { 
        }
    }
}
