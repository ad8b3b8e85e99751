namespace Pellenex.ValvaRo.SharePoint.Base.WebServiceSiteData
{
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Proxy of the SharePoint SiteData web service (_vti_bin/SiteData.asmx)
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "SiteDataSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class SiteData : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetURLSegments", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool GetURLSegments(string strURL, out string strWebID, out string strBucketWebID, out string strListID, out string strItemID)
        {
            object[] results = this.Invoke("GetURLSegments", new object[] { strURL });
            strWebID = (string)results[1];
            strBucketWebID = (string)results[2];
            strListID = (string)results[3];
            strItemID = (string)results[4];
            return (bool)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListCollection", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetListCollection(out _sList[] vLists)
        {
            object[] results = this.Invoke("GetListCollection", new object[0]);
            vLists = (_sList[])results[1];
            return (uint)results[0];
        }
    }

    /// <summary>
    /// A list of the site as returned by GetListCollection
    /// </summary>
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class _sList
    {
        public string InternalName { get; set; }

        public string DefaultViewUrl { get; set; }
    }
}
