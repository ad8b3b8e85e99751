/*
 * Holds an endpoint, a document type and a string-to-string field map, all set together by the
 * constructor and left writable through public setters.
 */
using System.Collections.Generic;


namespace ValvaRo.SharePoint.REST
{
    public class ListItemProperties
    {
        public ListItemProperties(string endpoint, string documentType, Dictionary<string, string> fieldList)
        {
            this.Endpoint = endpoint;
            this.DocumentType = documentType;
            this.FieldList = fieldList;
        }

        public string Endpoint { get; set; }

        public string DocumentType { get; set; }

        public Dictionary<string, string> FieldList { get; set; }
    }
}
