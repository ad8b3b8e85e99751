namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// OData format asked of SharePoint through the Accept header
    /// </summary>
    public enum FormatType
    {
        /// <summary>
        /// No Accept header is sent
        /// </summary>
        Json,

        /// <summary>
        /// application/json;odata=verbose
        /// </summary>
        JsonVerbose,

        /// <summary>
        /// application/json;odata=minimalmetadata
        /// </summary>
        minimalmetadata,

        /// <summary>
        /// application/json;odata=nometadata
        /// </summary>
        NoMetadata
    }
}
