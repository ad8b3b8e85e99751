/*
 * Sorts every known filing location into three groups for a filing menu: one sender-chosen
 * location, a capped list of suggested locations, and all the rest. Load is the entry point and
 * runs the steps in order: it refreshes the base collection, resets every location's type and
 * selection, resolves the sender-chosen location, and builds suggestions. Suggestions come from a
 * GUID-ranking retriever when the new-suggestions setting is on, or else from contact-based store
 * records. FilterLocations then splits the groups apart and stamps each location's type. Messages
 * the base class announces are forwarded to the base logger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Registry;
using ValvaRo.Search.Utilities;
using ValvaRo.Suggestions;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.StoresDb;
using Pellenex.ValvaRo.Locations;

namespace Pellenex.ValvaRo.FilingUI.Model
{
   public class MenuLocationManager : FilingLocationManager<FilingDialogLocation>
   {
      /// <summary>
      /// Ordered suggestions; BuildNewSuggestedLocations and BuildSuggestedLocations fill it, and
      /// FilterLocations trims it to the menu size.
      /// </summary>
      private readonly List<FilingDialogLocation> suggestedLocations = new List<FilingDialogLocation>();
      /// <summary>
      /// Null unless the GUID given to Load matched exactly one location.
      /// </summary>
      private FilingDialogLocation senderChoosenLocation;
      /// <summary>
      /// Replaced by a new list on every FilterLocations call, so a wrapper taken from
      /// OtherLocations before that call keeps showing the old list.
      /// </summary>
      private List<FilingDialogLocation> otherLocations = new List<FilingDialogLocation>();

      protected MenuLocationManager( IDictionary<string, string> folderSeparators, bool filing )
          : base( folderSeparators, filing )
      {
         // Every message the base class announces reaches OnFilingLocationManagerAnnounce.
         Announce += OnFilingLocationManagerAnnounce;
      }

      public ReadOnlyCollection<FilingDialogLocation> SuggestedLocations
      {
         // AsReadOnly wraps the live list, so later clears, trims and additions show through the
         // returned collection.
         get { return suggestedLocations.AsReadOnly(); }
      }

      public ReadOnlyCollection<FilingDialogLocation> OtherLocations
      {
         get { return otherLocations.AsReadOnly(); }
      }

      public FilingDialogLocation SenderChoosenLocation
      {
         get { return senderChoosenLocation; }
      }

      /// <summary>
      /// This Load is to support functionality that is designed for when you have a list of 
      /// recipients using a VIP class or similar. You can instead send it a user prep'd recipients list which will 
      /// produce suggested word locations and if there is a contact who has a sender location it will show that too.
      /// </summary>
      public void Load( string entryId, string conversationID, string subject, HashSet<string> recipients, string senderChoosenLocationGUID, string bodyForContentBasedSuggestion)
      {
         //To minimize duplicated code, we'll just call the other function that which does the same thing essentially.
         Load(entryId, conversationID, subject, new List<string>(recipients).AsReadOnly(), senderChoosenLocationGUID, bodyForContentBasedSuggestion);
      }

      // methods

      public void Load( string entryId, string conversationID, string subject, ReadOnlyCollection<string> recipients, string senderChoosenLocationGUID, string bodyForContentBasedSuggestion )
      {
         ManagedAddInLogger.Instance.Profile();

         Refresh();

         foreach ( var location in AllLocations )
         {
            // Resets every location first, so types from an earlier Load don't persist;
            // ApplyFilteredLocationTypes later overwrites this only for the sender-chosen and
            // suggested locations.
            location.LocationType = FilingLocationType.All;     //Default on start
            location.Selected = false;
         }

         // This must run before FilterLocations, which relies on senderChoosenLocation to remove
         // that location from both lists.
         BuildSenderChosenLocation( senderChoosenLocationGUID );

         if ( UserSettings.EnableNewSuggestions )
         {
            // At most 13 GUIDs are kept here; FilterLocations may cut the list down further to the
            // menu group size.
            var bestSuggestedLocationGuids = GetBestSuggestedLocationGuids( entryId, conversationID, subject, recipients, bodyForContentBasedSuggestion ).Take( 13 ).ToList();

            BuildNewSuggestedLocations( bestSuggestedLocationGuids );
            ManagedAddInLogger.Instance.Log( "GetBestSuggestedLocationGuids FINISH" );
         }
         else
         {
            BuildSuggestedLocations( recipients );
         }
         // This runs for both suggestion paths.
         FilterLocations();
         ManagedAddInLogger.Instance.Profile();
      }

      private void BuildSenderChosenLocation( string senderChoosenLocationGUID )
      {
         ManagedAddInLogger.Instance.Log( "Build sender chosen location" );

         // Cleared first so a blank GUID or a failed match leaves no location from an earlier
         // Load.
         senderChoosenLocation = null;

         if ( !string.IsNullOrWhiteSpace( senderChoosenLocationGUID ) )
         {
            ManagedAddInLogger.Instance.Profile();

            // The GUID comparison here is exact and case-sensitive, unlike the case-insensitive
            // match in BuildNewSuggestedLocations.
            var locations = AllLocations.Where( location => ( location.Guid == senderChoosenLocationGUID ) ).ToList();

            // A GUID that matches no location, or matches two or more, leaves no sender-chosen
            // location.
            if ( locations != null && locations.Count == 1 )
            {
               senderChoosenLocation = locations[ 0 ];
            }
         }
      }

      /// <summary>
      /// This function builds the new suggested locations on the basis of what has been set on the config. 
      /// </summary>
      private void BuildNewSuggestedLocations( List<string> suggestedLocationGuids )
      {
         suggestedLocations.Clear();

         foreach ( string suggestedLocationGuid in suggestedLocationGuids )
         {
            // Takes the first case-insensitive GUID match; a GUID with no matching location is
            // skipped, and the retriever's order is kept.
            var foundLocation = AllLocations.Where( x => String.Equals( x.Guid, suggestedLocationGuid, StringComparison.OrdinalIgnoreCase ) ).Select( x => x ).FirstOrDefault();
            if ( foundLocation != null )
            {
               suggestedLocations.Add( foundLocation );
            }
         }
      }

      private List<string> GetBestSuggestedLocationGuids( string entryId, string conversationID, string subject, ReadOnlyCollection<string> recipients, string body )
      {
         MailItemFilingInformation filingInformation = new MailItemFilingInformation()
         {
            EntryID = entryId,
            ConversationID = conversationID,
            Subject = subject,
            Recipients = recipients.ToList(),
            Body = body,
         };
         MailItemLocationRetriever suggestedLocationRetriever = new MailItemLocationRetriever( filingInformation );
         // The retriever is asked for GUIDs ranked for manual filing; the caller keeps only the
         // first 13.
         return suggestedLocationRetriever.GetLocationGuids( global::ValvaRo.Suggestions.Enums.FilingType.ManualFiling );
      }

      public void FilterLocations()
      {
         ManagedAddInLogger.Instance.Profile();

         otherLocations.Clear();
         // Starts from a full copy of AllLocations, and then the sender-chosen and suggested
         // entries are removed from it.
         otherLocations = AllLocations.ToList();                 //Anything in Recent and Frequent that is in suggested will not display

         if ( senderChoosenLocation != null )                    //...or ANY input in favourites
         {
            otherLocations.Remove( SenderChoosenLocation );
            // Removing the sender-chosen location from the suggestions means it appears only as
            // the sender-chosen entry.
            suggestedLocations.Remove( senderChoosenLocation );  //No need for Sender locations as it'll never show a sender location in the top. They can only come through the suggested.
         }

         // Trimming must come before the removal loop below, so that suggestions cut off here stay
         // in otherLocations.
         AdjustSuggestedLocationCounts();

         foreach ( var location in suggestedLocations )
         {
            // List.Remove takes out only the first equal entry.
            otherLocations.Remove( location );
         }

         ApplyFilteredLocationTypes();
      }

      protected void BuildSuggestedLocations( ReadOnlyCollection<string> recipients )
      {
         ManagedAddInLogger.Instance.Profile();
         // Only up to this many suggestions are gathered.
         var quickFileCount = QuickFileHelper.DynamicMenuGroupMaxSize;
         var usableStores = BuildUsableSuggstedLocationStores( recipients );
         var locations = GatherLocations( usableStores ).ToList();

         suggestedLocations.Clear();
         foreach ( var location in locations )
         {
            var guid = location.Guid;

            FilingDialogLocation dialogLocation;

            // A cached location is updated in place so existing references stay valid; an unknown
            // GUID gets a new location that is added to the managed collection.
            if ( GuidCache.TryGetValue( guid, out dialogLocation ) ) //Exists
            {
               dialogLocation.UpdateFrom( location );
            }
            else
            {
               dialogLocation = TransferFilingLocation( location );
               AddInternal( dialogLocation );
            }

            suggestedLocations.Add( dialogLocation );

            // Stops as soon as the cap is reached; because the check runs after each add, a cap of
            // 0 never matches, and the later trim in AdjustSuggestedLocationCounts then empties
            // the list.
            if ( suggestedLocations.Count == quickFileCount )
            {
               return;
            }
         }
      }

      private IEnumerable<Dictionary<string, object>> BuildUsableSuggstedLocationStores( ReadOnlyCollection<string> recipients )
      {
         ManagedAddInLogger.Instance.Profile();
         var suggestedLocations = BuildSuggstedLocationsforContacts( recipients );

         // The query is deferred and only runs when the caller enumerates it (the ToList in
         // BuildSuggestedLocations).
         var filterdStores = from store in suggestedLocations
                             let pathLocation = (string)store[ "path_location" ]
                             select new { pathLocation, store };

         var validStores = from filterdStore in filterdStores
                           where FolderSeparators.ContainsKey( Stores.SplitPathLocation( filterdStore.pathLocation ).Item1 )
                           select filterdStore.store;

         return validStores;
      }

      private List<Dictionary<string, object>> BuildSuggstedLocationsforContacts( ReadOnlyCollection<string> recipients )
      {
         ManagedAddInLogger.Instance.Profile();
         using ( var stores = new Stores() )
         {
            // The list is fully built before the Stores instance is disposed, so it stays usable
            // after the using block.
            return stores.GetActiveStoresForContacts( recipients, "msg" );
         }
      }

      private void AdjustSuggestedLocationCounts()
      {
         if ( !SuggestedLocations.Any() )
         {
            return;
         }

         var quickFileCount = QuickFileHelper.DynamicMenuGroupMaxSize;
         var suggestionsCount = SuggestedLocations.Count;

         if ( suggestionsCount > quickFileCount )
         {
            // For example, with a group size of 10 and 13 suggestions, RemoveRange(10, 3) keeps
            // the first 10.
            suggestedLocations.RemoveRange( quickFileCount, suggestionsCount - quickFileCount );
         }
      }

      private void ApplyFilteredLocationTypes()
      {
         if ( SenderChoosenLocation != null )
         {
            // The sender-chosen location was already removed from both lists, so this type is not
            // overwritten by the loop below.
            SenderChoosenLocation.LocationType = FilingLocationType.SenderChosen;
         }

         foreach ( var location in suggestedLocations )
         {
            location.LocationType = FilingLocationType.Suggested;
         }
      }

      private void OnFilingLocationManagerAnnounce( object sender, ReportEventArgs e )
      {
         ManagedAddInLogger.Instance.BaseLogger.Log( e.Message );  //With Interop it seems there are multiple paths to __debug out, this closes that off so it's easier to test and see.
      }
   }
}
