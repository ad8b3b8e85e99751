/*
 * Lists SharePoint sites and subsites through Microsoft Graph for one level of a chained discovery
 * setup, keeps those that pass this level's name rules, and hands each one to the next level. The
 * Request methods fetch only the first page and turn Graph errors into Stats counters plus an
 * incomplete-results flag. The list methods follow next-page links and filter each page locally.
 * The Discover methods walk the chain by calling the next level's Discover methods recursively,
 * filling Collection objects, CollectionList and Location entries. A true return or a
 * HasIncompleteResults flag makes every caller up the chain stop at once.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery
{
    /// <summary>
    /// A site-type level. It reads its name rules (Name, LIName, HasPartialURLMatch,
    /// HasPartialNameMatch, HasCaseInsensitiveName, Ignore flags), its neighbours (PreviousLevel,
    /// NextLevel) and the shared Stats counters from SetupLevel. The Discover methods check
    /// PreviousLevel and NextLevel at run time and throw on a chain shape they do not accept.
    /// </summary>
    internal class SetupLevelSite : SetupLevel
    {
        public SetupLevelSite(GraphServiceClient graphServiceClient) : base(graphServiceClient) { }

        /// <summary>
        /// Fetches the first page of sites that match the level's search term. On success it wraps
        /// the Graph response. On a Graph service error it returns a collection flagged as
        /// incomplete. Paging and local filtering are done by GetSiteListForCurrentLevel.
        /// </summary>
        public async Task<SitesCollection> RequestSites()
        {
            // The try block either returns or throws, so the return after it is reached only
            // through the catch, where this flag has been set to true.
            bool hasIncompleteResults = false;
            try
            {
                // The counter is raised before the request is sent, so failed queries are counted
                // as site queries as well as in QueriesFailed.
                Stats.SiteQueries++;
                string search;
                // A partial URL match cannot be expressed as a search on names, so every site is
                // requested ("*") and the WebUrl test runs locally. Otherwise the name is wrapped
                // in wildcards and URL-encoded. For example, "HR Docs" becomes "*HR+Docs*",
                // because UrlEncode keeps '*' and turns the space into '+'.
                if (string.IsNullOrWhiteSpace(Name) || HasPartialURLMatch)
                {
                    search = "*";
                }
                else
                {
                    search = HttpUtility.UrlEncode("*" + Name + "*");
                }
                // "root" is selected so the local filters can keep only sites whose Root is set.
                // "webUrl" is added only when a URL filter will read it or when the next level is
                // a document-library level.
                string[] selectConditions = { "id", "name", "displayName", "root" };
                if (HasPartialURLMatch || NextLevel is SetupLevelDocLib)
                {
                    selectConditions = new[] { "id", "name", "displayName", "root", "webUrl" };
                }
                // Top asks for up to 999 sites per page. If the service returns full pages, 2500
                // sites take three requests: this one plus two next-link requests in
                // GetSiteListForCurrentLevel.
                var foundSites = await GraphServiceClient.Sites.GetAsync(r =>
                {
                    r.QueryParameters.Top = 999;
                    r.QueryParameters.Search = search;
                    r.QueryParameters.Select = selectConditions;
                });
                // Only the first page is wrapped here. OdataNextLink on the wrapped response
                // drives the paging loops in GetSiteListForCurrentLevel.
                return new SitesCollection(foundSites);


            }
            catch (ServiceException ex)
            {
                // For site listing, every service error code marks the result incomplete, so the
                // caller returns it at once and the walk stops.
                hasIncompleteResults = true;
                Stats.QueriesFailed++;
                Stats.SiteLevelIssues++;
                // Error logging has its own try, so an exception while reporting does not stop the
                // error code from being classified below. Only the logging exception's message is
                // recorded.
                try
                {
                    LogExtensiveServiceError("Site(A)", ex);
                }
                catch (Exception logEx)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Error Report Failed for Site(A)", logEx.Message, Pellenex.Diagnostics.ReportLevelType.Error);
                }
                // Each failure raises exactly one of these counters, chosen by the Graph error
                // code. Any code not listed, including a differently cased variant, falls into
                // UnencounteredIssues.
                switch (ex.Error.Code)
                {
                    case "unauthenticated":
                        Stats.UnauthenticatedIssues++;
                        break;
                    case "InvalidAuthenticationToken":
                        Stats.InvalidAuthenticationTokenIssues++;
                        break;
                    case "timeout":
                        Stats.TimeoutIssues++;
                        break;
                    default:
                        Stats.UnencounteredIssues++;
                        break;
                }
            }

            return new SitesCollection(hasIncompleteResults);
        }

        /// <summary>
        /// Fetches the first page of sites the signed-in user follows (the Me endpoint). No search
        /// term is sent, so every name and URL rule is applied locally in
        /// GetSiteListForCurrentLevel. On a service error it returns an incomplete collection, just
        /// as RequestSites does.
        /// </summary>
        public async Task<SitesCollection> RequestFollowedSites()
        {
            bool hasIncompleteResults = false;
            try
            {
                Stats.SiteQueries++;

                // Followed sites are fetched in pages of 99. The loops in
                // GetSiteListForCurrentLevel follow the next-page link until it is null, so the page
                // size does not cap the total.
                string[] selectConditions = { "id", "displayName" };
                // "webUrl" is added on the same conditions as in RequestSites. "name" and "root"
                // are not selected here, and the followed-site filters read only DisplayName and
                // WebUrl.
                if (HasPartialURLMatch || NextLevel is SetupLevelDocLib)
                {
                    selectConditions = new[] { "id", "displayName", "webUrl" };
                };

                var followedSites = await GraphServiceClient.Me.FollowedSites.GetAsync(r =>
                {
                    r.QueryParameters.Top = 99;
                    r.QueryParameters.Select = selectConditions;
                });
                // The followed flag tells SitesCollection to keep this response in the
                // FollowedSites slot, which the followed branch of GetSiteListForCurrentLevel
                // reads and pages through.
                return new SitesCollection(followedSites, followed: true);
            }
            catch (ServiceException ex)
            {
                // As in RequestSites, any service error marks the result incomplete. The counters
                // are classified the same way, with "Site(B)" identifying this query in the log.
                hasIncompleteResults = true;
                Stats.QueriesFailed++;
                Stats.SiteLevelIssues++;
                try
                {
                    LogExtensiveServiceError("Site(B)", ex);
                }
                catch (Exception logEx)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Error Report Failed for Site(B)", logEx.Message, Pellenex.Diagnostics.ReportLevelType.Error);
                }
                switch (ex.Error.Code)
                {
                    case "unauthenticated":
                        Stats.UnauthenticatedIssues++;
                        break;
                    case "InvalidAuthenticationToken":
                        Stats.InvalidAuthenticationTokenIssues++;
                        break;
                    case "timeout":
                        Stats.TimeoutIssues++;
                        break;
                    default:
                        Stats.UnencounteredIssues++;
                        break;
                }
            }

            return new SitesCollection(hasIncompleteResults);
        }

        /// <summary>
        /// Fetches the first page of direct subsites of the given site, filtered by the level's
        /// search term. Unlike the other Request methods, some error codes are treated as "no
        /// subsites" rather than as incomplete results, so one inaccessible site does not stop the
        /// walk.
        /// </summary>
        public async Task<SitesCollection> RequestSubsites(Microsoft.Graph.Models.Site site)
        {
            bool hasIncompleteResults = false;
            try
            {
                Stats.SiteQueries++;

                // With no name, or with a partial URL match, Search stays null, so no wildcard is
                // sent and all subsites are requested. Otherwise the term is built as in
                // RequestSites.
                string search = null;
                if (!string.IsNullOrWhiteSpace(Name) && !HasPartialURLMatch)
                {
                    search = HttpUtility.UrlEncode("*" + Name + "*");
                }
                // "root" is not requested for subsites, and GetSubsiteListForCurrentLevel applies
                // no Root test.
                string[] selectConditions = { "id", "name", "displayName" };
                if (HasPartialURLMatch || NextLevel is SetupLevelDocLib)
                {
                    selectConditions = new[] { "id", "name", "displayName", "webUrl" };
                };
                // The subsites of site.Id are queried, so the site passed in must have its Id
                // populated.
                var subsites = await GraphServiceClient.Sites[site.Id].Sites.GetAsync(r =>
                {
                    r.QueryParameters.Top = 999;
                    r.QueryParameters.Search = search;
                    r.QueryParameters.Select = selectConditions;
                });
                // The subsites flag places the response in the Subsites slot, which
                // GetSubsiteListForCurrentLevel and DiscoverTargetDocLibOrFolder read.
                return new SitesCollection(subsites, subsites: true);

            }
            catch (ServiceException ex)
            {
                // hasIncompleteResults is not set here. Each case of the switch decides whether
                // this failure stops the walk.
                Stats.QueriesFailed++;
                Stats.SiteLevelIssues++;
                try
                {
                    LogExtensiveServiceError("Site(C)", ex);
                }
                catch (Exception logEx)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Error Report Failed for Site(C)", logEx.Message, Pellenex.Diagnostics.ReportLevelType.Error);
                }
                switch (ex.Error.Code)
                {
                    // Not-found, access-denied, locked and not-allowed sites are only counted and
                    // leave the flag false. Callers then carry on with the other sites instead of
                    // aborting.
                    case "itemNotFound":
                        Stats.ItemsNotFound++;
                        break;
                    case "accessDenied":
                    case "resourceLocked":
                    case "notAllowed":
                        Stats.ItemsNotAllowed++;
                        break;
                    // Authentication, timeout and unknown errors set the flag, and
                    // DiscoverSubsites and DiscoverTargetDocLibOrFolder return early when it is
                    // set.
                    case "unauthenticated":
                        Stats.UnauthenticatedIssues++;
                        hasIncompleteResults = true;
                        break;
                    case "InvalidAuthenticationToken":
                        Stats.InvalidAuthenticationTokenIssues++;
                        hasIncompleteResults = true;
                        break;
                    case "timeout":
                        Stats.TimeoutIssues++;
                        hasIncompleteResults = true;
                        break;
                    default:
                        Stats.UnencounteredIssues++;
                        hasIncompleteResults = true;
                        break;
                }
            }

            return new SitesCollection(hasIncompleteResults);
        }

        /// <summary>
        /// Builds this level's full site list. It requests the first page, follows every
        /// OdataNextLink, and appends only the entries that pass the level's rules to List. The
        /// followed-sites path is taken when either the global user setting or this level's own
        /// DiscoverOnlyFollowedSites is on. Otherwise all sites from the search are used, filtered
        /// by Root and by the name rules.
        /// </summary>
        public async Task<SitesCollection> GetSiteListForCurrentLevel()
        {
            if (global::Common.Registry.UserSettings.DiscoverOnlyFollowedSites || DiscoverOnlyFollowedSites)
            {
                SitesCollection followedSites = await RequestFollowedSites();
                // A failed first request is passed straight back, so its HasIncompleteResults
                // reaches the Discover caller before any paging is tried.
                if (followedSites.HasIncompleteResults) {  return followedSites; }

                // The branches are tested in order, so an empty Name wins first, and a partial URL
                // match wins over a partial name match. Every branch drops entries whose
                // DisplayName is null or blank.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    // List is replaced by the filtered first page, and the loop below then appends
                    // each later page filtered the same way.
                    followedSites.List = followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName)).ToList();
                    // Next-page requests run outside RequestFollowedSites' catch, so a service
                    // error on a later page propagates to the caller rather than setting
                    // HasIncompleteResults. Each page adds one to SiteQueries.
                    while (followedSites.FollowedSites.OdataNextLink != null)
                    {
                        followedSites.FollowedSites = await GraphServiceClient.Me.FollowedSites.WithUrl(followedSites.FollowedSites.OdataNextLink).GetAsync();
                        Stats.SiteQueries++;
                        followedSites.List.AddRange(
                            followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName)).ToList()
                        );
                    }
                }
                else if (HasPartialURLMatch)
                {
                    // The URL test is a substring match on WebUrl. In the case-insensitive form,
                    // the lowercased WebUrl is searched for LIName. For example, a WebUrl
                    // containing "/sites/Finance-Team" matches when LIName is "finance".
                    followedSites.List = HasCaseInsensitiveName ?
                        followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                        :
                        followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.WebUrl.Contains(Name)).ToList();
                    while (followedSites.FollowedSites.OdataNextLink != null)
                    {
                        followedSites.FollowedSites = await GraphServiceClient.Me.FollowedSites.WithUrl(followedSites.FollowedSites.OdataNextLink).GetAsync();
                        Stats.SiteQueries++;
                        followedSites.List.AddRange(
                            HasCaseInsensitiveName ?
                            followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                            :
                            followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.WebUrl.Contains(Name)).ToList()
                        );
                    }
                }
                else if (HasPartialNameMatch)
                {
                    // The partial name match on followed sites tests DisplayName only, because
                    // "name" was not selected for them.
                    followedSites.List = HasCaseInsensitiveName ?
                        followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.ToLowerInvariant().Contains(LIName)).ToList()
                        :
                        followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.Contains(Name)).ToList();
                    while (followedSites.FollowedSites.OdataNextLink != null)
                    {
                        followedSites.FollowedSites = await GraphServiceClient.Me.FollowedSites.WithUrl(followedSites.FollowedSites.OdataNextLink).GetAsync();
                        Stats.SiteQueries++;
                        followedSites.List.AddRange(
                            HasCaseInsensitiveName ?
                            followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.ToLowerInvariant().Contains(LIName)).ToList()
                            :
                            followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.Contains(Name)).ToList()
                        );
                    }
                }
                else
                {
                    // The exact match also tests DisplayName only. With HasCaseInsensitiveName,
                    // the lowercased DisplayName must equal LIName, so "Legal" matches only when
                    // LIName is "legal".
                    followedSites.List = HasCaseInsensitiveName ?
                        followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.ToLowerInvariant().Equals(LIName)).ToList()
                        :
                        followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.Equals(Name)).ToList();
                    while (followedSites.FollowedSites.OdataNextLink != null)
                    {
                        followedSites.FollowedSites = await GraphServiceClient.Me.FollowedSites.WithUrl(followedSites.FollowedSites.OdataNextLink).GetAsync();
                        Stats.SiteQueries++;
                        followedSites.List.AddRange(
                            HasCaseInsensitiveName ?
                            followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.ToLowerInvariant().Equals(LIName)).ToList()
                            :
                            followedSites.FollowedSites.Value.Where(fs => !string.IsNullOrWhiteSpace(fs.DisplayName) && fs.DisplayName.Equals(Name)).ToList()
                        );
                    }
                }
                return followedSites;
            }
            else
            {
                // The non-followed path starts from the search results of RequestSites, which
                // already narrowed them on the server when Name is set and there is no partial URL
                // match.
                SitesCollection sites = await RequestSites();
                if (sites.HasIncompleteResults) { return sites; }

                // Ignore inverts the rule. A site is kept only when neither Name nor DisplayName
                // triggers the test, and every Ignore branch also requires Root to be set and
                // DisplayName not to be blank.
                if (Ignore)
                {
                    // IgnorePrefix is checked before IgnoreSuffix, so when both are set only the
                    // prefix rule applies.
                    if (IgnorePrefix)
                    {
                        // For example, with Name "Archive" and case-sensitive matching, a site
                        // with DisplayName "Archive Legal" is dropped, while "Legal Archive" is
                        // kept.
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().StartsWith(LIName) && !s.DisplayName.ToLowerInvariant().StartsWith(LIName)).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.StartsWith(Name) && !s.DisplayName.StartsWith(Name)).ToList();
                        // As in the followed path, next-page requests here are not inside
                        // RequestSites' catch, so a Graph error on a later page propagates out of
                        // this method.
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().StartsWith(LIName) && !s.DisplayName.ToLowerInvariant().StartsWith(LIName)).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.StartsWith(Name) && !s.DisplayName.StartsWith(Name)).ToList()
                            );
                        }
                    }
                    else if (IgnoreSuffix)
                    {
                        // Suffix rule: with Name "Archive", "Legal Archive" is dropped and
                        // "Archive Legal" is kept.
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().EndsWith(LIName) && !s.DisplayName.ToLowerInvariant().EndsWith(LIName)).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.EndsWith(Name) && !s.DisplayName.EndsWith(Name)).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().EndsWith(LIName) && !s.DisplayName.ToLowerInvariant().EndsWith(LIName)).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.EndsWith(Name) && !s.DisplayName.EndsWith(Name)).ToList()
                            );
                        }
                    }
                    else if (HasPartialURLMatch)
                    {
                        // With a partial URL match the search was "*", so every site arrives.
                        // Sites whose WebUrl contains the name are removed, and all others with a
                        // Root and a display name stay.
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.WebUrl.Contains(Name)).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.WebUrl.Contains(Name)).ToList()
                            );
                        }
                    }
                    else if (HasPartialNameMatch)
                    {
                        // A site is dropped when either Name or DisplayName contains the name,
                        // because both Contains tests must be false for it to be kept.
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().Contains(LIName) && !s.DisplayName.ToLowerInvariant().Contains(LIName)).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.Contains(Name) && !s.DisplayName.Contains(Name)).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().Contains(LIName) && !s.DisplayName.ToLowerInvariant().Contains(LIName)).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.Contains(Name) && !s.DisplayName.Contains(Name)).ToList()
                            );
                        }
                    }
                    else
                    {
                        // Exact ignore: only sites whose Name or DisplayName equals the name
                        // exactly (or, case-insensitively, equals LIName after lowercasing) are
                        // removed.
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().Equals(LIName) && !s.DisplayName.ToLowerInvariant().Equals(LIName)).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.Equals(Name) && !s.DisplayName.Equals(Name)).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.ToLowerInvariant().Equals(LIName) && !s.DisplayName.ToLowerInvariant().Equals(LIName)).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && !s.Name.Equals(Name) && !s.DisplayName.Equals(Name)).ToList()
                            );
                        }
                    }
                }
                else
                {
                    // The branch order matches the followed path: empty Name first, then partial
                    // URL, then partial name, then exact.
                    if (string.IsNullOrWhiteSpace(Name))
                    {
                        // With no Name, every site that has Root set and a non-blank DisplayName
                        // is kept. The Root test is why RequestSites selects "root".
                        sites.List = sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName)).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName)).ToList()
                            );
                        }
                    }
                    else if (HasPartialURLMatch)
                    {
                        // WebUrl was selected because HasPartialURLMatch is true in this branch,
                        // so the URL test has the field it reads.
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && s.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && s.WebUrl.Contains(Name)).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && s.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && s.WebUrl.Contains(Name)).ToList()
                            );
                        }
                    }
                    else if (HasPartialNameMatch)
                    {
                        // A site is kept when either Name or DisplayName contains the name. For
                        // example, Name "hr" keeps a site named "hr-team" even if its DisplayName
                        // is "People".
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.ToLowerInvariant().Contains(LIName) || s.DisplayName.ToLowerInvariant().Contains(LIName))).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.Contains(Name) || s.DisplayName.Contains(Name))).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.ToLowerInvariant().Contains(LIName) || s.DisplayName.ToLowerInvariant().Contains(LIName))).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.Contains(Name) || s.DisplayName.Contains(Name))).ToList()
                            );
                        }
                    }
                    else
                    {
                        // An exact match on either field is enough. A site named "finance" whose
                        // DisplayName is "Finance Department" is kept under case-sensitive
                        // matching only when Name equals "finance".
                        sites.List = HasCaseInsensitiveName ?
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.ToLowerInvariant().Equals(LIName) || s.DisplayName.ToLowerInvariant().Equals(LIName))).ToList()
                            :
                            sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.Equals(Name) || s.DisplayName.Equals(Name))).ToList();
                        while (sites.RootSites.OdataNextLink != null)
                        {
                            sites.RootSites = await GraphServiceClient.Sites.WithUrl(sites.RootSites.OdataNextLink).GetAsync();
                            Stats.SiteQueries++;
                            sites.List.AddRange(
                                HasCaseInsensitiveName ?
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.ToLowerInvariant().Equals(LIName) || s.DisplayName.ToLowerInvariant().Equals(LIName))).ToList()
                                :
                                sites.RootSites.Value.Where(s => s.Root != null && !string.IsNullOrWhiteSpace(s.DisplayName) && (s.Name.Equals(Name) || s.DisplayName.Equals(Name))).ToList()
                            );
                        }
                    }
                }
                // List now holds the filtered entries from every page, and RootSites holds the
                // last page fetched.
                return sites;
            }
        }

        /// <summary>
        /// Builds the filtered list of direct subsites of the given site, following next-page links
        /// like GetSiteListForCurrentLevel but without the Root test or the Ignore rules.
        /// </summary>
        public async Task<SitesCollection> GetSubsiteListForCurrentLevel(Microsoft.Graph.Models.Site site)
        {
            SitesCollection subsites = await RequestSubsites(site);
            // Besides the incomplete case, the method returns unchanged when Subsites is null
            // rather than dereferencing it.
            if (subsites.HasIncompleteResults || subsites.Subsites == null) { return subsites; }

            if (string.IsNullOrWhiteSpace(Name))
            {
                // With no Name, every subsite with a non-blank DisplayName is kept, and later
                // pages are appended by the loop.
                subsites.List = subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName)).ToList();
                while (subsites.Subsites.OdataNextLink != null)
                {
                    // The next link is a full URL, so the top-level Sites builder with WithUrl
                    // fetches the following page of subsites. Its response has the same collection
                    // type as the subsites request.
                    subsites.Subsites = await GraphServiceClient.Sites.WithUrl(subsites.Subsites.OdataNextLink).GetAsync();
                    Stats.SiteQueries++;
                    subsites.List.AddRange(
                        subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName)).ToList()
                    );
                }
            }
            else if (HasPartialURLMatch)
            {
                // Subsites are kept when their WebUrl contains the name. The case-insensitive form
                // searches the lowercased WebUrl for LIName.
                subsites.List = HasCaseInsensitiveName ?
                    subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && ss.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                    :
                    subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && ss.WebUrl.Contains(Name)).ToList();
                while (subsites.Subsites.OdataNextLink != null)
                {
                    subsites.Subsites = await GraphServiceClient.Sites.WithUrl(subsites.Subsites.OdataNextLink).GetAsync();
                    Stats.SiteQueries++;
                    subsites.List.AddRange(
                        HasCaseInsensitiveName ?
                        subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && ss.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                        :
                        subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && ss.WebUrl.Contains(Name)).ToList()
                    );
                }
            }
            else if (HasPartialNameMatch)
            {
                // A subsite is kept when either Name or DisplayName contains the name, just as for
                // root sites.
                subsites.List = HasCaseInsensitiveName ?
                    subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.ToLowerInvariant().Contains(LIName) || ss.DisplayName.ToLowerInvariant().Contains(LIName))).ToList()
                    :
                    subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.Contains(Name) || ss.DisplayName.Contains(Name))).ToList();
                while (subsites.Subsites.OdataNextLink != null)
                {
                    subsites.Subsites = await GraphServiceClient.Sites.WithUrl(subsites.Subsites.OdataNextLink).GetAsync();
                    Stats.SiteQueries++;
                    subsites.List.AddRange(
                        HasCaseInsensitiveName ?
                        subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.ToLowerInvariant().Contains(LIName) || ss.DisplayName.ToLowerInvariant().Contains(LIName))).ToList()
                        :
                        subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.Contains(Name) || ss.DisplayName.Contains(Name))).ToList()
                    );
                }
            }
            else
            {
                // Exact match on either Name or DisplayName. A later-page failure here also
                // propagates, since these requests are outside RequestSubsites' catch.
                subsites.List = HasCaseInsensitiveName ?
                    subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.ToLowerInvariant().Equals(LIName) || ss.DisplayName.ToLowerInvariant().Equals(LIName))).ToList()
                    :
                    subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.Equals(Name) || ss.DisplayName.Equals(Name))).ToList();
                while (subsites.Subsites.OdataNextLink != null)
                {
                    subsites.Subsites = await GraphServiceClient.Sites.WithUrl(subsites.Subsites.OdataNextLink).GetAsync();
                    Stats.SiteQueries++;
                    subsites.List.AddRange(
                        HasCaseInsensitiveName ?
                        subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.ToLowerInvariant().Equals(LIName) || ss.DisplayName.ToLowerInvariant().Equals(LIName))).ToList()
                        :
                        subsites.Subsites.Value.Where(ss => !string.IsNullOrWhiteSpace(ss.DisplayName) && (ss.Name.Equals(Name) || ss.DisplayName.Equals(Name))).ToList()
                    );
                }
            }

            return subsites;
        }

        /// <summary>
        /// Resolves one named subsite under site along a fixed path and passes it to the next level
        /// to finish the target. It adds this subsite's display name to the description when this
        /// level contributes a description part. It returns the next level's result, null when no
        /// subsite matches, or an incomplete marker when the subsite query failed.
        /// </summary>
        public async Task<TargetLocationData> DiscoverTargetDocLibOrFolder(Microsoft.Graph.Models.Site site, TargetLocationData targetLocationData)
        {
            // Throws unless the previous level is a site level and this level has a Name, since
            // the lookup below needs a name to match.
            if (!(PreviousLevel is SetupLevelSite) || string.IsNullOrWhiteSpace(Name)) { throw new Exception("PreviousLevel calling this function has to be Site. This level must be Named."); }

            SitesCollection subsites = await RequestSubsites(site);
            // An incomplete subsite query becomes a TargetLocationData with the incomplete flag,
            // which the Discover callers check before adding a location.
            if (subsites.HasIncompleteResults) { return new TargetLocationData(hasIncompleteResults: true); }

            // A null result means "no location here", and DiscoverSites and DiscoverSubsites skip
            // to the next site when they receive it.
            if (subsites.Subsites == null) { return null; }

            // Only the first page of subsites is searched, with no paging. SingleOrDefault throws
            // InvalidOperationException when more than one subsite matches by Name or DisplayName,
            // so the name must pick out at most one.
            Microsoft.Graph.Models.Site s = HasCaseInsensitiveName ?
                subsites.Subsites.Value.SingleOrDefault(ss => ss.Name.ToLowerInvariant().Equals(LIName) || ss.DisplayName.ToLowerInvariant().Equals(LIName))
                :
                subsites.Subsites.Value.SingleOrDefault(ss => ss.Name.Equals(Name) || ss.DisplayName.Equals(Name));

            if (s != null)
            {
                // The description part is added before recursing, so outer levels' parts are added
                // before inner ones. IsDescriptionPartPrefix is passed through to decide where the
                // part goes.
                if (IsDescriptionPartLevel)
                {
                    targetLocationData.AddDescriptionPart(s.DisplayName, IsDescriptionPartPrefix);
                }

                // The matched subsite becomes the parent for the next level, whose own
                // DiscoverTargetDocLibOrFolder continues the lookup and returns the final data.
                if (NextLevel is SetupLevelSite)
                {
                    targetLocationData = await (NextLevel as SetupLevelSite).DiscoverTargetDocLibOrFolder(s, targetLocationData);
                    return targetLocationData;
                }
                else if (NextLevel is SetupLevelDocLib)
                {
                    targetLocationData = await (NextLevel as SetupLevelDocLib).DiscoverTargetDocLibOrFolder(s, targetLocationData);
                    return targetLocationData;
                }
                else
                {
                    throw new Exception("NextLevel is expected to be Site or DocLib.");
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the subsites of site that pass this level's rules and sends each one down the
        /// chain. At a collection level each subsite starts its own Collection. At a description
        /// level each subsite is resolved to one target location. Otherwise the caller's collection
        /// is passed through unchanged. It returns true as soon as any part of the walk reports
        /// incomplete results, and callers treat that as a signal to stop.
        /// </summary>
        public async Task<bool> DiscoverSubsites(Microsoft.Graph.Models.Site site, Collection collection)
        {
            if (!(PreviousLevel is SetupLevelSite)) { throw new Exception("PreviousLevel is expected to be Site."); }

            SitesCollection subsites = await GetSubsiteListForCurrentLevel(site);
            // On a failed subsite query, true is returned without touching collection, so the
            // caller marks its own collection as incomplete.
            if (subsites.HasIncompleteResults) { return true; }

            if (IsCollectionLevel)
            {
                // CollectionList is created lazily and then only appended to, so repeated calls on
                // this level, one per parent site, add to the same list.
                if (CollectionList == null) { CollectionList = new List<Collection>(); }

                if (NextLevel is SetupLevelDocLib)
                {
                    foreach (var s in subsites.List)
                    {
                        // The collection parameter is overwritten, so any collection passed in by
                        // the caller is not used at a collection level. Each subsite gets a
                        // Collection named after its DisplayName.
                        collection = new Collection(s.DisplayName, Protocol.SharePoint, HasSearchOnlyCollections, HasUnloadedCollections);
                        // When the next level reports incomplete results, this collection is
                        // flagged and true is returned at once. It is not added to CollectionList,
                        // and the remaining subsites are not visited.
                        if (await (NextLevel as SetupLevelDocLib).DiscoverDocLibs(s, collection)) { collection.HasIncompleteResults = true; return true; }
                        // Collections without any discovered location are dropped, unless they are
                        // flagged as incomplete.
                        if (collection.Locations.Count > 0 || collection.HasIncompleteResults) { CollectionList.Add(collection); }
                    }
                    return false;
                }
                else if (NextLevel is SetupLevelSite)
                {
                    foreach (var s in subsites.List)
                    {
                        collection = new Collection(s.DisplayName, Protocol.SharePoint, HasSearchOnlyCollections, HasUnloadedCollections);
                        if (await (NextLevel as SetupLevelSite).DiscoverSubsites(s, collection)) { collection.HasIncompleteResults = true; return true; }
                        if (collection.Locations.Count > 0 || collection.HasIncompleteResults) { CollectionList.Add(collection); }
                    }
                    return false;
                }
                else { throw new Exception("Invalid setup format. NextLevel needs to be DocLib."); }
            }
            else if (IsDescriptionLevel)
            {
                // A description level adds locations to a collection created higher up the chain,
                // so it throws when called without one.
                if (collection == null) { throw new Exception("Collection level must have passed before the Description level."); }

                foreach (var s in subsites.List)
                {
                    // Each subsite seeds a new TargetLocationData, which the next level completes
                    // or replaces with null.
                    TargetLocationData targetLocationData = new TargetLocationData(s);

                    if (NextLevel is SetupLevelDocLib)
                    {
                        targetLocationData = await (NextLevel as SetupLevelDocLib).DiscoverTargetDocLibOrFolder(s, targetLocationData);
                    }
                    else if (NextLevel is SetupLevelSite)
                    {
                        targetLocationData = await (NextLevel as SetupLevelSite).DiscoverTargetDocLibOrFolder(s, targetLocationData);
                    }
                    else { throw new Exception("NextLevel expected to be Site or DocLib"); }

                    // A null result means the next level found no target under this subsite, so
                    // nothing is added and the loop moves on.
                    if (targetLocationData != null)
                    {
                        // An incomplete result flags the shared collection and stops the whole
                        // walk, so no later subsite is added to it.
                        if (targetLocationData.HasIncompleteResults) { collection.HasIncompleteResults = true; return true; }

                        // Each resolved target becomes one SharePoint Location and raises
                        // LocationsDiscovered by one.
                        collection.Locations.Add(new Location(targetLocationData, Protocol.SharePoint));
                        Stats.LocationsDiscovered++;
                    }
                    else { continue; }
                }
                return false;
            }
            else
            {
                // A pass-through level forwards the caller's collection to the next level for
                // every subsite and stops at the first true.
                if (NextLevel is SetupLevelDocLib)
                {
                    foreach (var s in subsites.List)
                    {
                        if (await (NextLevel as SetupLevelDocLib).DiscoverDocLibs(s, collection)) { return true; }
                    }
                    return false;
                }
                else if (NextLevel is SetupLevelSite)
                {
                    foreach (var s in subsites.List)
                    {
                        if (await (NextLevel as SetupLevelSite).DiscoverSubsites(s, collection)) { return true; }
                    }
                    return false;
                }
                else { throw new Exception("Invalid setup. NextLevel should be DocLib or Site."); }
            }
        }

        /// <summary>
        /// Entry point for a site level at the top of the chain, or directly after a consolidation
        /// level. It uses GetSiteListForCurrentLevel (followed sites or search results) instead of
        /// subsites and then distributes the sites exactly as DiscoverSubsites does. It returns
        /// true when discovery has to stop because results are incomplete.
        /// </summary>
        public async Task<bool> DiscoverSites(Collection collection)
        {
            // A null PreviousLevel is allowed, since this level may start the chain. Any previous
            // level that is not a consolidation level throws.
            if (PreviousLevel != null && !(PreviousLevel is SetupLevelConsolidation)) { throw new Exception("PreviousLevel must be Consolidation or empty."); }

            SitesCollection sites = await GetSiteListForCurrentLevel();
            // An incomplete site list stops discovery at once, and the caller is responsible for
            // flagging the collection.
            if (sites.HasIncompleteResults) { return true; }

            if (IsCollectionLevel)
            {
                // As in DiscoverSubsites, CollectionList is created once and then appended to on
                // every call.
                if (CollectionList == null) { CollectionList = new List<Collection>(); }

                if (NextLevel is SetupLevelDocLib)
                {
                    foreach (var s in sites.List)
                    {
                        // Each top-level site starts its own Collection named after its
                        // DisplayName, replacing whatever collection was passed in.
                        collection = new Collection(s.DisplayName, Protocol.SharePoint, HasSearchOnlyCollections, HasUnloadedCollections);
                        // Incomplete results from the document-library level flag this collection
                        // and stop the loop before it is added to CollectionList.
                        if (await (NextLevel as SetupLevelDocLib).DiscoverDocLibs(s, collection)) { collection.HasIncompleteResults = true; return true; }
                        if (collection.Locations.Count > 0 || collection.HasIncompleteResults) { CollectionList.Add(collection); }
                    }
                    return false;
                }
                else if (NextLevel is SetupLevelSite)
                {
                    foreach (var s in sites.List)
                    {
                        collection = new Collection(s.DisplayName, Protocol.SharePoint, HasSearchOnlyCollections, HasUnloadedCollections);
                        // A nested site level receives the new collection and fills it through
                        // DiscoverSubsites. Its true return marks this collection incomplete.
                        if (await (NextLevel as SetupLevelSite).DiscoverSubsites(s, collection)) { collection.HasIncompleteResults = true; return true; }
                        if (collection.Locations.Count > 0 || collection.HasIncompleteResults) { CollectionList.Add(collection); }
                    }
                    return false;
                }
                else { throw new Exception("Invalid setup. NextLevel needs to be Site or DocLib."); }
            }
            else if (IsDescriptionLevel)
            {
                // Locations are added to the caller's collection, so a description level without
                // one throws.
                if (collection == null) { throw new Exception("Collection level must have passed before the Description level."); }

                foreach (var s in sites.List)
                {
                    TargetLocationData targetLocationData = new TargetLocationData(s);

                    if (NextLevel is SetupLevelDocLib)
                    {
                        targetLocationData = await (NextLevel as SetupLevelDocLib).DiscoverTargetDocLibOrFolder(s, targetLocationData);
                    }
                    else if (NextLevel is SetupLevelSite)
                    {
                        targetLocationData = await (NextLevel as SetupLevelSite).DiscoverTargetDocLibOrFolder(s, targetLocationData);
                    }
                    else { throw new Exception("NextLevel must be Site or DocLib."); }

                    if (targetLocationData != null)
                    {
                        // The first incomplete target flags the collection and returns true, so
                        // sites after it in the list are not visited.
                        if (targetLocationData.HasIncompleteResults) { collection.HasIncompleteResults = true; return true; }

                        collection.Locations.Add(new Location(targetLocationData, Protocol.SharePoint));
                        Stats.LocationsDiscovered++;
                    }
                    else { continue; }
                }
                return false;
            }
            {
                // The two branches above always return or throw, so this block runs only when the
                // level is neither a collection nor a description level. It forwards the caller's
                // collection for every site and stops at the first true.
                if (NextLevel is SetupLevelDocLib)
                {
                    foreach (var s in sites.List)
                    {
                        if (await (NextLevel as SetupLevelDocLib).DiscoverDocLibs(s, collection)) { return true; }
                    }
                    return false;
                }
                else if (NextLevel is SetupLevelSite)
                {
                    foreach (var s in sites.List)
                    {
                        if (await (NextLevel as SetupLevelSite).DiscoverSubsites(s, collection)) { return true; }
                    }
                    return false;
                }
                else { throw new Exception("Invalid setup format. NextLevel should be Site or DocLib."); }
            }
        }
    }
}
