// Stands in for CSOM's Microsoft.SharePoint.Client.Utilities.HttpUtility
// (Microsoft.SharePoint.Client.Runtime.dll): decodes a URL-encoded key or value.
namespace Microsoft.SharePoint.Client.Utilities
{
    public sealed class HttpUtility
    {
        public static string UrlKeyValueDecode(string keyOrValueToDecode)
        {
            return keyOrValueToDecode == null ? null : System.Uri.UnescapeDataString(keyOrValueToDecode.Replace('+', ' '));
        }
    }
}
