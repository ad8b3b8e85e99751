namespace ValvaRo.SharePoint.SearchUtilities
{
using System;
using System.Net;
using System.Net.Http;
using Cyredor.Search;
using ValvaRo.Search;
  using ValvaRo.SharePoint.REST;
  using Microsoft.SharePoint.Client.Utilities;

/// <summary>
/// Sharepoint URL Builder class
/// </summary>
public class SharePointUrlBuilder
  {
    /// <summary>
    /// String to hold the full Url to make REST API calls
    /// </summary>
    private string restUrl;
    /// <summary>
    /// Only the host-name constructor recomputes this. A builder made from a Uri keeps true and
    /// uses the on-premise download endpoint.
    /// </summary>
    private bool isOnPremiseTenant = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointUrlBuilder"/> class.
    /// </summary>
    /// <param name="hostName">Name of the host.</param>
    public SharePointUrlBuilder(string hostName)
    {
      // restUrl starts as null, and null plus a string gives that string. A null hostName leaves
      // "".
      this.restUrl += hostName;
      // Online only when "sharepoint.com" occurs after index 0, case-insensitively. Null or empty
      // counts as on-premise.
      this.isOnPremiseTenant = string.IsNullOrEmpty(hostName) || !(hostName.ToLower().IndexOf("sharepoint.com") > 0);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointUrlBuilder"/> class.
    /// </summary>
    /// <param name="folderUri">The folder URI.</param>
    public SharePointUrlBuilder(Uri folderUri)
    {
      this.restUrl = folderUri.AbsoluteUri;
    }

    /// <summary>
    /// Attaches the name of the folder.
    /// </summary>
    /// <param name="folderName">Name of the folder.</param>
    /// <param name="filterMsg">Filter msg files or not.</param>
    /// <returns>Returns the current instance of the <see cref="SharePointUrlBuilder"/> class.</returns>
    public SharePointUrlBuilder AttachFolderName(string folderName, bool filterMsg = true)
    {
      // Every builder method appends to restUrl in place, so one instance yields one URL. A second
      // call builds on top of the first result.
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }

      var filterMsgInUrl = filterMsg ? "&FilterValue1=msg" : string.Empty;

      // Gives
      // ".../_api/web/getfolderbyserverrelativeurl('/site/Docs')/Files?$select=...&FilterValue1=msg&$orderby=ListItemAllFields/Modified
      // desc". The on-premise variant below omits the $orderby.
      this.restUrl += "_api/web/getfolderbyserverrelativeurl('" +
                     Utilities.GetProperDecodedPath(folderName) +
                     "')/Files?$select=ServerRelativeUrl,Name,UniqueId,TimeLastModified,Length" +
                     filterMsgInUrl +
                     "&$orderby=ListItemAllFields/Modified desc";
      return this;
    }

    /// <summary>
    /// Attaches the name of the folder.
    /// </summary>
    /// <param name="folderName">Name of the folder.</param>
    /// <param name="filterMsg">Filter msg files or not.</param>
    /// <returns>Returns the current instance of the <see cref="SharePointUrlBuilder" /> class.</returns>
    public SharePointUrlBuilder AttachFolderNameForOnPremiseSite(string folderName, bool filterMsg = true)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }

      var filterMsgInUrl = filterMsg ? "&FilterValue1=msg" : string.Empty;

      this.restUrl += "_api/web/getfolderbyserverrelativeurl('" +
                     Utilities.GetProperDecodedPath(folderName) +
                     "')/Files?$select=ServerRelativeUrl,Name,UniqueId,TimeLastModified,Length" +
                     filterMsgInUrl;

      return this;
    }

    /// <summary>
    /// Attaches the folder filter.
    /// </summary>
    /// <param name="isOnPremise">if set to <c>true</c> [is on premise].</param>
    /// <returns>Returns the current instance of the <see cref="SharePointUrlBuilder" /> class.</returns>
    public SharePointUrlBuilder AttachFolderFilter(bool isOnPremise = false)
    {
      if (isOnPremise)
      {
        // No slash check here: restUrl must already end at a folder resource. Only the online
        // branch adds the Modified ordering.
        this.restUrl += "/Files?$select=ServerRelativeUrl,Name,UniqueId,TimeLastModified,Length" +
                        "&FilterValue1=msg";
      }
      else
      {
        this.restUrl += "/Files?$select=ServerRelativeUrl,Name,UniqueId,TimeLastModified,Length" +
                        "&FilterValue1=msg" +
                        "&$orderby=ListItemAllFields/Modified desc";
      }

      return this;
    }

    /// <summary>
    /// Gets the list item URL.
    /// </summary>
    /// <returns>Returns List item URL.</returns>
    public string GetListItemUrl()
    {
      return this.restUrl;
    }

    /// <summary>
    /// Gets the constructed URL.
    /// </summary>
    /// <returns>Returns the constructed URL.</returns>
    public string GetConstructedUrl()
    {
      // Same value as GetListItemUrl. Neither getter changes the builder.
      return this.restUrl;
    }

    /// <summary>
    /// Gets the list item download URL.
    /// </summary>
    /// <returns>Returns the list item download URL.</returns>
    public string GetListItemDownloadUrl(string siteRelativePath, string fileName)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }

      // Ensures a separator: "/site/Docs" plus "a.msg" gives "/site/Docs/a.msg".
      if (!fileName.StartsWith("/"))
      {
        fileName = "/" + fileName;
      }

      string apiLocation;

      // The endpoint choice follows isOnPremiseTenant. The trailing "/$value" requests the file
      // content.
      if (isOnPremiseTenant)
      {
        apiLocation = "_api/Web/GetFileByServerRelativeUrl(";
      }
      else
      {
        apiLocation = "_api/Web/GetFileByServerRelativePath(decodedurl=";
      }

      return this.restUrl +
             apiLocation +
             "'" +
             Utilities.GetProperDecodedPath(siteRelativePath + fileName) +
             "'" +
             ")" +
             "/$value";
    }

    /// <summary>
    /// Gets the list item download URL.
    /// </summary>
    /// <returns>Returns the list item download URL.</returns>
    public string GetListItemDownloadUrl(string fileName)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }

      string apiLocation;

      if (isOnPremiseTenant)
      {
        apiLocation = "_api/Web/GetFileByServerRelativeUrl(";
      }
      else
      {
        apiLocation = "_api/Web/GetFileByServerRelativePath(decodedurl=";
      }

      return this.restUrl +
             apiLocation +
             "'" +
             Utilities.GetProperDecodedPath(fileName) +
             "'" +
             ")" +
             "/$value";
    }

    /// <summary>
    /// Gets the file Details URL.
    /// </summary>
    /// <param name="webServerRelativePath">The web server relative path.</param>
    /// <param name="rootFolderName">Name of the root folder.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="isOnPremise">if set to <c>true</c> [is on premise].</param>
    /// <returns>Returns the list item download URL.</returns>
    public string GetFileDetailsUrl(string webServerRelativePath, string rootFolderName, string fileName, bool isOnPremise = false)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }

      string encodedFileName = WebUtility.UrlDecode(fileName);

      // Same plus-preserving rule as in the scanner: "a%20b.msg" is decoded, "a+b.msg" is kept.
      if (!encodedFileName.Equals(fileName.Replace("+", " "), StringComparison.OrdinalIgnoreCase))
      {
        fileName = encodedFileName;
      }

      // The slash test uses the decoded value, but the undecoded value is kept.
      rootFolderName = WebUtility.UrlDecode(rootFolderName).StartsWith("/") ? rootFolderName : "/" + rootFolderName;
      fileName = fileName.StartsWith("/") ? fileName : "/" + fileName;

      string apiLocationWithClosingBracket = string.Empty;

      // Here the endpoint follows the parameter, not isOnPremiseTenant.
      if (isOnPremise)
      {
        apiLocationWithClosingBracket = "_api/Web/GetFileByServerRelativeUrl(";
      }
      else
      {
        apiLocationWithClosingBracket = "_api/Web/GetFileByServerRelativePath(decodedurl=";
      }

      // Drops the web path when the root or file already contains it. For example, "/sites/a"
      // inside "/sites/a/Docs" is dropped. An empty web path also matches and stays empty.
      if (this.CheckIfStringExist(rootFolderName, webServerRelativePath) || this.CheckIfStringExist(fileName, webServerRelativePath))
      {
        webServerRelativePath = string.Empty;
      }

      string serverRelativeUrl = string.Empty;

      // Substring match anywhere in fileName, not only as a prefix. Root "/Docs" with file
      // "/a.msg" gives "/Docs/a.msg", and with "/Docs/a.msg" it stays "/Docs/a.msg".
      if (fileName.IndexOf(WebUtility.UrlDecode(rootFolderName), StringComparison.CurrentCultureIgnoreCase) >= 0)
      {
        serverRelativeUrl = webServerRelativePath + fileName;
      }
      else
      {
        serverRelativeUrl = webServerRelativePath + rootFolderName + fileName;
      }

      // No "/$value", so this addresses the file resource itself rather than its content.
      return this.restUrl +
             apiLocationWithClosingBracket +
             "'" +
             Utilities.GetProperDecodedPath(serverRelativeUrl) +
             "'" +
             ")";
    }

    /// <summary>
    /// Gets the list item download URL.
    /// </summary>
    /// <param name="listName">Name of the list.</param>
    /// <param name="itemId">The itemId.</param>
    /// <returns>Returns the list item download URL.</returns>
    public string GetListItemDownloadUrlById(string listName, string itemId)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }
      

      return this.restUrl;
    }

    /// <summary>
    /// Gets the folders URL.
    /// </summary>
    /// <param name="folderName">Name of the folder.</param>
    /// <returns>Returns the folders URL.</returns>
    public string GetFoldersUrl(string folderName)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }
      
      this.restUrl += 
                     "_api/web/getfolderbyserverrelativeurl('" +
                     Utilities.GetProperDecodedPath(folderName) +
                     "')/?$expand=Folders&$select=ServerRelativeUrl,Name,UniqueId,TimeLastModified";

      return this.restUrl;
    }

    /// <summary>
    /// Gets the folders URL.
    /// </summary>
    /// <param name="folderName">Name of the folder.</param>
    /// <param name="isOnPremise">if set to <c>true</c> [is on premise].</param>
    /// <returns>Returns the folders URL.</returns>
    public string GetFoldersUrl(string folderName, bool isOnPremise)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }

      // Decodes only when UrlKeyValueDecode changes the text. Empty names are passed through.
      if (folderName != string.Empty && this.IsHtmlEncoded(folderName))
      {
        folderName = this.GetDecodedString(folderName);
      }

      this.restUrl +=
                     "_api/web/getfolderbyserverrelativeurl('" +
                     Utilities.GetProperDecodedPath(folderName) +
                     "')/?$expand=Folders&$select=ServerRelativeUrl,Name,UniqueId,TimeLastModified";

      return this.restUrl;
    }

    /// <summary>
    /// Gets the change query URL.
    /// </summary>
    /// <param name="folderName">Name of the folder.</param>
    /// <returns>Returns the change query URL.</returns>
    public string GetChangeQueryUrl(string folderName)
    {
      if (!restUrl.EndsWith("/"))
      {
        restUrl += "/";
      }
      
      this.restUrl += folderName;

      return this.restUrl;
    }

    /// <summary>
    /// Gets the formatted change query folder.
    /// </summary>
    /// <param name="folderName">Name of the folder.</param>
    /// <returns>Returns the formatted change query folder.</returns>
    public string GetFormattedChangeQueryFolder(string folderName)
    {
      // "My Docs" and "My%20Docs" both become "My_x0020_Docs".
      return folderName.Replace(" ", "_x0020_").Replace("%20", "_x0020_");
    }

    /// <summary>
    /// Gets the query for deleted items.
    /// </summary>
    /// <param name="lastScannedTime">The last scanned time.</param>
    /// <returns>Returns the query for deleted items.</returns>
    public string GetQueryForDeletedItems(DateTime lastScannedTime)
    {
      this.restUrl = this.restUrl.EndsWith("/") ? this.restUrl + "_api/web/RecycleBin" : this.restUrl + "/_api/web/RecycleBin";

      // MinValue means no filter, so the whole recycle bin is queried.
      if (lastScannedTime != DateTime.MinValue)
      {
        // The "o" suffix depends on Kind: "Z" for Utc, an offset for Local, none for Unspecified.
        this.restUrl = this.restUrl + "?$filter=DeletedDate gt datetime'" + lastScannedTime.ToString("o").Replace("+", "%2B") + "'";
      }

      return this.restUrl;
    }

    /// <summary>
    /// Gets the encoded path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>Encoded string</returns>
    private string GetEncodedPath(string path)
    {
      if (!this.IsHtmlEncoded(path))
      {
        path = WebUtility.HtmlEncode(path);
      }

      return path;
    }

    /// <summary>
    /// Check if the string is HTML encoded or not.
    /// </summary>
    /// <param name="text">The text</param>
    /// <returns>Returns true or false</returns>
    private bool IsHtmlEncoded(string text)
    {
      // Counts as encoded whenever decoding returns different text.
      return HttpUtility.UrlKeyValueDecode(text) != text;
    }

    /// <summary>
    /// Gets the decoded string.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <returns>Decoded string</returns>
    private string GetDecodedString(string text)
    {
      return HttpUtility.UrlKeyValueDecode(text);
    }

    /// <summary>
    /// Check if the given string is duplicated or not.
    /// </summary>
    /// <param name="source">The source string.</param>
    /// <param name="lookUpString">The look up string.</param>
    /// <returns>Returns true if it duplicated otherwise returns false</returns>
    private bool CheckIfStringExist(string source, string lookUpString)
    {
      // Decode url and find match
      source = WebUtility.UrlDecode(source);
      lookUpString = WebUtility.UrlDecode(lookUpString);
      // Culture-aware and case-insensitive. An empty lookUpString always matches.
      if (source.IndexOf(lookUpString, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;

      return false;
    }
  }
}
