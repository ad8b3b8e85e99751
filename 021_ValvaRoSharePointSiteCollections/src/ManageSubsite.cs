/*
 * Creates one subsite under a site collection from a named web template, using a new authenticated
 * context on that site collection. Failures are logged and then rethrown to the caller.
 */
using ValvaRo.SharePointSiteCollections.Logger;
using Microsoft.SharePoint.Client;
using Pellenex.Diagnostics;
using System;

namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The class manage sub site.
    /// </summary>
    public static class ManageSubSite
    {
        #region Create Subsite
        /// <summary>
        /// To create a subsite
        /// </summary>
        /// <param name="siteTitle">siteTitle</param>
        /// <param name="sitecollectionUrl">sitecollectionUrl</param>
        /// <param name="description">description</param>
        /// <param name="sitePath">sitePath</param>
        /// <param name="customeTemplates">customeTemplates</param>
        public static void CreateSubsite(string siteTitle, string sitecollectionUrl, string description, string sitePath, string customeTemplates)
        {
            SharePointSiteCollectionsLogger.Instance.Profile();
            // The context targets the site collection URL, so the new web is added directly under
            // its root web.
            CredentialsManager credentialsManager = new CredentialsManager(sitecollectionUrl);
            using (ClientContext clientContext = credentialsManager.GetClientContext())
            {
                try
                {
                    WebCreationInformation creationInformation = new WebCreationInformation();
                    creationInformation.Title = siteTitle;
                    // sitePath is the URL segment relative to the parent web, not a full URL.
                    creationInformation.Url = sitePath;
                    creationInformation.Description = description;
                    // customeTemplates is a single template name, such as the full name found by
                    // SolutionDeploy, and is passed through unchanged even when empty.
                    creationInformation.WebTemplate = customeTemplates;
                    clientContext.Web.Webs.Add(creationInformation);
                    // The Add call reaches the server only here, so server-side errors surface at
                    // this line and not at Add.
                    clientContext.ExecuteQuery();
                    SharePointSiteCollectionsLogger.Instance.Log("Subsite created successfully", sitePath, ReportLevelType.Information);
                }
                catch (Exception ex)
                {
                    SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in creating subsite", ex, ReportLevelType.Error);
                    throw;
                }
            }
        }
        #endregion
    }
}
