/*
 * Data for one stored document, filled either from query dictionaries or from JSON result rows.
 */
using Newtonsoft.Json;
using System;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public class ViewpointItem
    {
        
        public String ViewPointItemName { get; set; }
        
        public String ViewPointFolderName { get; set; }
        
        public String ViewPointItemFullPath { get; set; }

        public Int32 ItemSize { get; set; }

        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// Binds the first result cell, named "Value", which DeleteEmail and GetEmail read as the
        /// document id.
        /// </summary>
        [JsonProperty("Value")]
        public Guid ScannedDocumentId { get; set; }

        [JsonProperty("Value1")]
        public Guid DocumentRevisionId { get; set; }
    }

}
