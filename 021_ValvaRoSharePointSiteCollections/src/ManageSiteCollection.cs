/*
 * Creates site collections through the tenant admin site, lists every site collection in the
 * tenant, and prepares a site collection so a subsite can be created from a custom web template.
 * Each method opens its own CredentialsManager and disposes the ClientContext it gets.
 * GetSiteCollections stores titles and URLs in two static arrays at matching indexes, so the
 * subsite form shows titles and reads CollectionUrls at the same index; both arrays stay empty
 * until the method has run once. SolutionDeploy looks for the template, uploads, installs and
 * applies the package when it is missing, then passes the template name to
 * ManageSubSite.CreateSubsite.
 */
using ValvaRo.SharePointSiteCollections.Logger;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The class manage site collection.
    /// </summary>
    public class ManageSiteCollection
    {
        #region Instance Variables
        /// <summary>
        /// The site collection titles.
        /// </summary>
        public static String[] AddDynamicArray;

        /// <summary>
        /// The site collection urls.
        /// </summary>
        public static string[] CollectionUrls;
        #endregion


        #region CreateSiteCollection
        /// <summary>
        /// Create SiteCollectionD.
        /// </summary>
        /// <param name="siteTitle">siteTitle.</param>
        /// <param name="sitePath">siteUrl.</param>
        /// <param name="userName">userName.</param>
        /// <returns>True or false.</returns>
        public static bool CreateSiteCollection(string siteTitle, string sitePath, string userName)
        {
            // status is only ever returned as true; any failure leaves through the rethrow below
            // instead of returning false.
            bool status = false;
            SharePointSiteCollectionsLogger.Instance.Profile();
            // Tenant operations need a context on the tenant admin site, not on the new site's own
            // URL.
            CredentialsManager credentialsManager = new CredentialsManager(ReadCofig.tenantAdminSiteURL);
            using (ClientContext clientContext = credentialsManager.GetClientContext())
            {
                try
                {
                    Tenant tenant = new Tenant(clientContext);
                    // The new site always goes under the /sites path; for host H and sitePath
                    // "team" the URL is H/sites/team.
                    string siteUrl = ReadCofig.hostSiteCollectionURL + "/sites/" + sitePath;
                    // Storage levels, time zone and template are the same for every site created
                    // here; only URL, owner and title come from the caller.
                    SiteCreationProperties siteCreationProperties = new SiteCreationProperties
                    {
                        Url = siteUrl,
                        Owner = userName,
                        Template = "STS#0",
                        Title = siteTitle,
                        StorageMaximumLevel = 1000,
                        StorageWarningLevel = 500,
                        TimeZoneId = 7
                    };

                    // CreateSite only queues the request; the server provisions the site
                    // asynchronously and reports progress through the returned operation.
                    SpoOperation spoOperation = tenant.CreateSite(siteCreationProperties);

                    clientContext.Load(spoOperation);
                    clientContext.ExecuteQuery();

                    // IsComplete is refreshed only by a new Load and ExecuteQuery, so the loop
                    // reloads the operation every two seconds. There is no upper bound: the call
                    // blocks until the server reports completion or a query throws.
                    while (!spoOperation.IsComplete)
                    {
                        Thread.Sleep(2000);

                        // Recheck the operation status. 
                        clientContext.Load(spoOperation);
                        clientContext.ExecuteQuery();

                    }

                    status = true;
                    SharePointSiteCollectionsLogger.Instance.Log("Site collection has been created Successfully", siteTitle, ReportLevelType.Information);
                    return status;
                }
                catch (Exception ex)
                {
                    SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in creating site collection", ex, ReportLevelType.Error);
                    // The rethrow keeps the original stack, so callers such as the creation form
                    // still receive the exception after it is logged.
                    throw;
                }
            }
        }
        #endregion

        #region Get all site collections
        /// <summary>
        /// Getting all sites.
        /// </summary>
        /// <returns>Sites.</returns>
        public static string[] GetSiteCollections()
        {
            SharePointSiteCollectionsLogger.Instance.Profile();
            // Listing also goes through the tenant admin site, so the admin URL in ReadCofig must
            // be set.
            CredentialsManager credentialsManager = new CredentialsManager(ReadCofig.tenantAdminSiteURL);
            using (ClientContext clientContext = credentialsManager.GetClientContext())
            {
                List<string> siteTitles = new List<string>();
                List<string> siteUrls = new List<string>();
                Tenant tenant = new Tenant(clientContext);
                // The start index is a paging token from the server; the string "0" asks for the
                // first page.
                string startIndex = "0";
                do
                {
                    // Each call returns one page of site properties; the true argument asks for
                    // the detailed form.
                    SPOSitePropertiesEnumerable sites = tenant.GetSitePropertiesFromSharePoint(startIndex, true);

                    clientContext.Load(sites);
                    clientContext.ExecuteQuery();
                    foreach (SiteProperties prop in sites)
                    {
                        siteTitles.Add(prop.Title.ToString());
                        siteUrls.Add(prop.Url);
                    }

                    // A null or empty token means the last page has been read, which ends the
                    // loop.
                    startIndex = sites.NextStartIndexFromSharePoint;
                }
                while (!string.IsNullOrEmpty(startIndex));

                // Both static arrays are built from lists filled in the same loop, so entry i of
                // each describes the same site; the titles array is also the return value.
                AddDynamicArray = siteTitles.ToArray();
                CollectionUrls = siteUrls.ToArray();
                return AddDynamicArray;
            }
        }
        #endregion

        #region Solution Deploy
        /// <summary>
        /// Solution deploy. 
        /// </summary>
        /// <param name="siteTitle">siteTitle.</param>
        /// <param name="sitecollectionName">sitecollectionName.</param>
        /// <param name="sitecollectionUrl">sitecollectionUrl.</param>
        /// <param name="description">description.</param>
        /// <param name="sitePath">sitePath.</param>
        public static void SolutionDeploy(string siteTitle, string sitecollectionName, string sitecollectionUrl, string description, string sitePath)
        {
            SharePointSiteCollectionsLogger.Instance.Profile();
            // This context targets the chosen site collection itself, where the template list and
            // the solution gallery live.
            CredentialsManager credentialsManager = new CredentialsManager(sitecollectionUrl);
            using (ClientContext clientContext = credentialsManager.GetClientContext())
            {
                Web oWeb = clientContext.Web;

                // Templates are read for locale 1033 only.
                WebTemplateCollection webTemplateCol = oWeb.GetAvailableWebTemplates(1033u, true);
                clientContext.Load(webTemplateCol);
                clientContext.ExecuteQuery();

                bool IsfoundWebTemplate = false;
                string webTemplate = "";

                foreach (WebTemplate template in webTemplateCol)
                {
                    // Contains picks the first template whose full name includes the text, and
                    // that full name, not the bare text, is what CreateSubsite receives.
                    if (template.Name.Contains("ValvaRoSiteTemplate") == true)
                    {
                        SharePointSiteCollectionsLogger.Instance.Log("ValvaRoSiteTemplate is found", sitecollectionUrl, ReportLevelType.Information);
                        IsfoundWebTemplate = true;
                        webTemplate = template.Name;
                        break;
                    }
                }

                // Only a missing template triggers the upload, install and apply sequence;
                // otherwise the subsite is created at once from the template already found.
                if (!IsfoundWebTemplate)
                {
                    SharePointSiteCollectionsLogger.Instance.Log("ValvaRoSiteTemplate is not found. Installing the template", sitecollectionUrl, ReportLevelType.Warning);

                    // GetByTitle and Load only queue work; the gallery is fetched in the same
                    // round trip as the upload below.
                    List solutionGallery = clientContext.Web.Lists.GetByTitle("Solution Gallery");
                    clientContext.Load(solutionGallery);

                    string assemblyFileLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // The package file ships next to the executing assembly; if it is absent,
                    // opening the stream throws and no subsite is created.
                    FileStream getUserSolution = new FileStream(Path.Combine(assemblyFileLocation, "ValvaRoSiteTemplate.wsp"), FileMode.Open, FileAccess.Read);

                    // Overwrite replaces a package of the same name already in the gallery, so a
                    // repeated run does not fail at the upload.
                    FileCreationInformation newFile = new FileCreationInformation() { ContentStream = getUserSolution, Url = "ValvaRoSiteTemplate.wsp", Overwrite = true };
                    Microsoft.SharePoint.Client.File uploadFile = solutionGallery.RootFolder.Files.Add(newFile);

                    clientContext.Load(uploadFile);
                    clientContext.ExecuteQuery();

                    // The package name and version 1.0 identify the package, and the same info
                    // object is passed to both Install and Apply.
                    DesignPackageInfo packageInfo = new DesignPackageInfo() { PackageGuid = Guid.Empty, MajorVersion = 1, MinorVersion = 0, PackageName = "ValvaRoSiteTemplate" };
                    // Strips the host to get a server-relative path; for host H and site
                    // collection H/sites/team it gives
                    // /sites/team/_catalogs/solutions/ValvaRoSiteTemplate.wsp, the solution
                    // gallery folder the file was uploaded to.
                    string solutionPath = sitecollectionUrl.Replace(ReadCofig.hostSiteCollectionURL, string.Empty) + "/_catalogs/solutions/ValvaRoSiteTemplate.wsp";

                    // Install is executed before Apply, because Apply works on the installed
                    // package.
                    DesignPackage.Install(clientContext, clientContext.Site, packageInfo, solutionPath);
                    clientContext.ExecuteQuery();

                    // Waits two seconds in total after the install query before applying.
                    Thread.Sleep(1_000);
                    Thread.Sleep(1_000);

                    DesignPackage.Apply(clientContext, clientContext.Site, packageInfo);
                    clientContext.ExecuteQuery();

                    Thread.Sleep(1_000);
                    Thread.Sleep(1_000);

                    // The template list is read again because the first collection was loaded
                    // before the package was applied.
                    WebTemplateCollection webTemplateCol1 = oWeb.GetAvailableWebTemplates(1033u, true);
                    clientContext.Load(webTemplateCol1);
                    clientContext.ExecuteQuery();

                    foreach (WebTemplate template in webTemplateCol1)
                    {
                        if (template.Name.Contains("ValvaRoSiteTemplate") == true)
                        {
                            SharePointSiteCollectionsLogger.Instance.Log("ValvaRoSiteTemplate is found", sitecollectionUrl, ReportLevelType.Information);
                            webTemplate = template.Name;
                            break;
                        }
                    }
                    // webTemplate comes from this second lookup; if that lookup finds no match, it
                    // keeps its empty initial value.
                    ManageSubSite.CreateSubsite(siteTitle, sitecollectionUrl, description, sitePath, webTemplate);
                }
                else
                {
                    // The template found in the first lookup is used directly, and no package work
                    // is done.
                    ManageSubSite.CreateSubsite(siteTitle, sitecollectionUrl, description, sitePath, webTemplate);
                }
            }
        }
        #endregion
    }
}
