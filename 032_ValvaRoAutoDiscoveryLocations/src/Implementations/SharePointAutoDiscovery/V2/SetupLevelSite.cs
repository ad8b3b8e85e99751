/*
 * Walks a SharePoint structure level by level. The first Site level picks root sites under a
 * hierarchy node, deeper Site levels pick non-root child sites, and each level filters by its name
 * rules before handing every site to the next Site or DocLib level. The collection level starts
 * one collection per site, carrying its search-only and unloaded flags, and keeps it only if
 * locations were found. Other levels pass the incoming collection down and add site titles on
 * description levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
   internal class SetupLevelSite : SetupLevel
   {
      /// <summary>
      /// A hierarchy node yields its root-site children, a site yields its non-root child sites,
      /// and any other node yields none. Ignore rules drop matches and win over inclusion rules.
      /// They are tried in the order prefix, suffix, partial URL, partial title, exact title, and
      /// inclusion uses the last three. Only the partial URL rule tests Path; the others test
      /// Title.
      /// </summary>
      private List<SharePointSite> GetSiteListForCurrentLevel(SharePointStruct @struct)
      {
         List<SharePointSite> list = new List<SharePointSite>();

         if (@struct.SharePointType == SharePointType.Hierarchy)
         {
            foreach (SharePointStruct childStruct in @struct.Children)
            {
               if (childStruct is SharePointSite asSite && asSite.IsRootSite)
               {
                  list.Add(asSite);
               }
            }
         }
         else if (@struct is SharePointSite)
         {
            foreach (SharePointStruct childStruct in @struct.Children)
            {
               if (childStruct is SharePointSite dChildSite && !dChildSite.IsRootSite)
               {
                  list.Add(dChildSite);
               }
            }
         }

         if (Ignore)
         {
            if (IgnorePrefix)
            {
               list = HasCaseInsensitiveName ? list.Where(s => !s.Title.ToLowerInvariant().StartsWith(LIName)).ToList() :
                  list.Where(s => !s.Title.StartsWith(Name)).ToList();
            }
            else if (IgnoreSuffix)
            {
               list = HasCaseInsensitiveName ? list.Where(s => !s.Title.ToLowerInvariant().EndsWith(LIName)).ToList() :
                  list.Where(s => !s.Title.EndsWith(Name)).ToList();
            }
            else if (HasPartialURLMatch)
            {
               list = HasCaseInsensitiveName ? list.Where(s => !s.Path.ToLowerInvariant().Contains(LIName)).ToList() :
                  list.Where(s => !s.Path.Contains(Name)).ToList();
            }
            else if (HasPartialNameMatch)
            {
               list = HasCaseInsensitiveName ? list.Where(s => !s.Title.ToLowerInvariant().Contains(LIName)).ToList() :
                  list.Where(s => !s.Title.Contains(Name)).ToList();
            }
            else
            {
               list = HasCaseInsensitiveName ? list.Where(s => !s.Title.ToLowerInvariant().Equals(LIName)).ToList() :
                  list.Where(s => !s.Title.Equals(Name)).ToList();
            }
         }
         else if (!string.IsNullOrWhiteSpace(Name))
         {
            if (HasPartialURLMatch)
            {
               list = HasCaseInsensitiveName ? list.Where(s => s.Path.ToLowerInvariant().Contains(LIName)).ToList() :
                  list.Where(s => s.Path.Contains(Name)).ToList();
            }
            else if (HasPartialNameMatch)
            {
               list = HasCaseInsensitiveName ? list.Where(s => s.Title.ToLowerInvariant().Contains(LIName)).ToList() :
                  list.Where(s => s.Title.Contains(Name)).ToList();
            }
            else
            {
               list = HasCaseInsensitiveName ? list.Where(s => s.Title.ToLowerInvariant().Equals(LIName)).ToList() :
                  list.Where(s => s.Title.Equals(Name)).ToList();
            }
         }

         return list;
      }

      /// <summary>
      /// Entry point for the first Site level, which may only follow a Consolidation or nothing.
      /// </summary>
      public void DiscoverSites(SharePointStruct sharePointHierarchy, Collection collection, string description = "")
      {
         if (PreviousLevel != null && PreviousLevel is not SetupLevelConsolidation)
            throw new Exception("The previous level must be Consolidation or none.");

         List<SharePointSite> l = GetSiteListForCurrentLevel(sharePointHierarchy);

         // At the collection level the description is passed on unchanged, so the site title
         // becomes the collection name rather than part of the description.
         if (IsCollectionLevel)
         {
            if (CollectionList == null) CollectionList = new List<Collection>();

            foreach (SharePointSite site in l)
            {
               collection = new Collection(site.Title, Protocol.SharePointV2, HasSearchOnlyCollections, HasUnloadedCollections);

               if (NextLevel is SetupLevelSite nextLevelSite)
               {
                  nextLevelSite.DiscoverSubsites(site, collection, description);
               }
               else if (NextLevel is SetupLevelDocLib nextLevelDocLib)
               {
                  nextLevelDocLib.DiscoverDocLibs(site, collection, description);
               }
               else
               {
                  // The next-level check sits inside the loop, so a level that finds no sites
                  // never reaches it.
                  throw new Exception("Invalid setup; next level must be Site or DocLib.");
               }

               // Empty collections are dropped, so a site without discovered locations produces no
               // collection.
               if (collection.Locations.Count > 0) CollectionList.Add(collection);
            }
         }
         else
         {
            // Outside the collection level the incoming collection is passed through as is, and on
            // a description level the site title is added through ModifyDescription.
            foreach (SharePointSite site in l)
            {
               if (NextLevel is SetupLevelSite nextLevelSite)
               {
                  nextLevelSite.DiscoverSubsites(site, collection, IsDescriptionLevel ? ModifyDescription(description, site.Title) : description);
               }
               else if (NextLevel is SetupLevelDocLib nextLevelDocLib)
               {
                  nextLevelDocLib.DiscoverDocLibs(site, collection, IsDescriptionLevel ? ModifyDescription(description, site.Title) : description);
               }
               else
               {
                  throw new Exception("Invalid setup; next level must be Site or DocLib.");
               }
            }
         }
      }

      /// <summary>
      /// Follows the same steps as DiscoverSites, but for the child sites of one site, and it must
      /// come after a Site level. It is private yet callable on the next level because that level
      /// is of the same class.
      /// </summary>
      private void DiscoverSubsites(SharePointSite site, Collection collection, string description)
      {
         if (PreviousLevel != null && PreviousLevel is not SetupLevelSite)
            throw new Exception("The previous level must be Site.");

         List<SharePointSite> l = GetSiteListForCurrentLevel(site);

         if (IsCollectionLevel)
         {
            if (CollectionList == null) CollectionList = new List<Collection>();

            foreach (SharePointSite subsite in l)
            {
               collection = new Collection(subsite.Title, Protocol.SharePointV2, HasSearchOnlyCollections, HasUnloadedCollections);

               if (NextLevel is SetupLevelSite nextLevelSite)
               {
                  nextLevelSite.DiscoverSubsites(subsite, collection, description);
               }
               else if (NextLevel is SetupLevelDocLib nextLevelDocLib)
               {
                  nextLevelDocLib.DiscoverDocLibs(subsite, collection, description);
               }
               else
               {
                  throw new Exception("Invalid setup; next level must be Site or DocLib.");
               }

               if (collection.Locations.Count > 0) CollectionList.Add(collection);
            }
         }
         else
         {
            foreach (SharePointSite subsite in l)
            {

               if (NextLevel is SetupLevelSite nextLevelSite)
               {
                  nextLevelSite.DiscoverSubsites(subsite, collection, IsDescriptionLevel ? ModifyDescription(description, subsite.Title) : description);
               }
               else if (NextLevel is SetupLevelDocLib nextLevelDocLib)
               {
                  nextLevelDocLib.DiscoverDocLibs(subsite, collection, IsDescriptionLevel ? ModifyDescription(description, subsite.Title) : description);
               }
               else
               {
                  throw new Exception("Invalid setup; next level must be Site or DocLib.");
               }
            }
         }
      }
   }
}
