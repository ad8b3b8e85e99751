/*
 * Scores filing locations, keyed by GUID, as suggestions for a message, using four separate
 * signals: conversation ID, subject text, recipients and body. Each public Get method returns a
 * map from location GUID to an integer weight. MergeLocationGuidsAndValues adds several such maps
 * into one total. CalculateLocationGuidsWeightValue turns a list of matched GUIDs, duplicates
 * included, into those weights according to the signal type. Subject matching reads a cached,
 * punctuation-cleaned copy of the location list, which is emptied whenever locationManager raises
 * RefreshFinished and rebuilt lazily on the next read. Every public Get method catches its own
 * exceptions, logs them and returns an empty map, so one failed signal does not stop the others.
 */
using Cyredor.Search;
using Pellenex.ValvaRo.Locations;
using ValvaRo.Search;
using Pellenex.ValvaRo.StoresDb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Common.Registry;
using System.Diagnostics;
using Pellenex.Diagnostics;
using ValvaRo.Search.Utilities;
using ValvaRo.Suggestions.Enums;

namespace ValvaRo.Suggestions
{
  public class LocationGuidRepository
  {
    /// <summary>
    /// Search index handed to the conversation-ID and content-similarity query helpers; this class
    /// does not query it directly.
    /// </summary>
    private readonly Cyredor.Search.Index index;
    private readonly FilingLocationManager<FilingLocation> locationManager;
    /// <summary>
    /// Cache behind AllLocations; null means it must be rebuilt from locationManager on the next
    /// read.
    /// </summary>
    private List<FilingLocation> allLocations;

    /// <summary>
    /// When true, the match logs also list every GUID with its weight, built by
    /// BuildLocationGuidAndValueString.
    /// </summary>
    private bool enableDetailedLogging;

    /// <summary>
    /// The cache is filled before the event handler is attached, so the first subject lookup does
    /// not pay for the build.
    /// </summary>
    public LocationGuidRepository(Cyredor.Search.Index index, FilingLocationManager<FilingLocation> locationManager, bool enableDetailedLogging)
    {
      this.index = index;
      this.locationManager = locationManager;
      // The getter caches the unsorted list in the field but returns a sorted copy, and this
      // assignment then replaces the field with that sorted copy.
      allLocations = AllLocations;
      this.locationManager.RefreshFinished += OnLocationManagerRefreshFinished;
      this.enableDetailedLogging = enableDetailedLogging;
    }

    #region Event Subscription

    /// <summary>
    /// Only drops the cache; the rebuild waits until the next AllLocations read, so several
    /// refreshes in a row cost one rebuild.
    /// </summary>
    private void OnLocationManagerRefreshFinished(object sender, EventArgs e)
    {
      allLocations = null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Every read returns a new list sorted by LastUsedTime, most recent first, even when the cache
    /// is already filled, so callers may reorder or filter it freely.
    /// </summary>
    private List<FilingLocation> AllLocations
    {
      get
      {
        if(allLocations == null)
        {
          // FilingLocation is a reference type, so the Description rewrites below change the
          // location objects themselves, not a copy.
          allLocations = locationManager.AllLocations.ToList();

          //To fix the spelt out weird issue
          for(int i = 0; i < allLocations.Count; i++)
          {
            // Only descriptions that contain one of the PunctuationSet strings are rebuilt. For
            // example "Smith (2007) Ltd" splits on the runs " (" and ") " into "Smith", "2007" and
            // "Ltd" and becomes "Smith 2007 Ltd".
            if(PunctuationSet().Any(allLocations[i].Description.Contains))
            {
              List<string> splittedSubjectLine = Regex.Split(allLocations[i].Description, @"[^a-zA-Z0-9-:.#&]+").ToList();
              // Drops tokens that have no letter or digit. Together with the next line, this also
              // removes the empty strings that Regex.Split yields when a separator run starts or
              // ends the text.
              splittedSubjectLine.RemoveAll(x => x.All(word => !char.IsLetterOrDigit(word)));
              splittedSubjectLine.RemoveAll(x => string.IsNullOrWhiteSpace(x));

              // The same cleaning is applied to subjects, so identical and partial matches compare
              // like with like.
              allLocations[i].Description = RemovePunctuationFromWordList(splittedSubjectLine);
            }
          }
        }

        return allLocations.OrderByDescending(x => x.LastUsedTime).ToList();
      }
    }

    #endregion

    /// <summary>
    /// The input may hold several whitespace-separated IDs. Each ID's folder names for the filing
    /// type are collected, and every location whose backslash-trimmed path is among them is
    /// weighted with the ConversationID scheme.
    /// </summary>
    public Dictionary<string, int> GetLocationGuidFromConversationID(string conversationId, Enums.FilingType filingType)
    {
      Stopwatch sw = Utilities.StopwatchStart();

      try
      {
        // A missing ID is logged as an error rather than a warning and yields an empty result.
        if(string.IsNullOrWhiteSpace(conversationId))
        {
          SuggestionsLogger.Instance.Log("(Conversation ID): Message is missing a Conversation ID", Utilities.StopwatchStop(sw), ReportLevelType.ERROR);
          return new Dictionary<string, int>();
        }

        List<string> currentConversationLocationPaths = new List<string>();

        // Split() with no arguments splits on whitespace. Empty parts are dropped and repeated IDs
        // are queried only once.
        var distinctConversationIds = conversationId.Split().Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray();
        foreach(string smallConversationId in distinctConversationIds)
        {
          //Get Location Guids
          ConversationIdQueryHelper conversationIdQueryHelper = new ConversationIdQueryHelper(index, smallConversationId);
          currentConversationLocationPaths.AddRange(conversationIdQueryHelper.GetFolderNames(filingType));
        }

        // The "warmup" check comes after the queries on purpose: a warmup call still runs the
        // index query but returns nothing.
        if(conversationId == "warmup")
        {
          SuggestionsLogger.Instance.Log("QueryRunnerWarmup", Utilities.StopwatchStop(sw));

          return new Dictionary<string, int>();
        }

        if(!currentConversationLocationPaths.Any())
        {
          SuggestionsLogger.Instance.Log(@"(Conversation ID): Found 0 location paths", conversationId + " | " + Utilities.StopwatchStop(sw));
          return new Dictionary<string, int>();
        }

        // Reads locationManager directly, not the cached list. Backslashes are trimmed from both
        // ends, so a path "\Projects\Alpha\" compares as "Projects\Alpha". Each location adds its
        // GUID at most once, whatever the number of matching folder names.
        var matches = locationManager.AllLocations.Select(x => new
                                                                {
                                                                  Guid = x.Guid,
                                                                  Path = ((PathInformation)x).Path.Trim(new[] { '\\' })
                                                                }).ToList().Where(x => currentConversationLocationPaths.Contains(x.Path)).Select(x => x.Guid).ToList();

        if(!matches.Any())
        {
          SuggestionsLogger.Instance.Log(@"(Conversation ID): Found 0 matches", conversationId + " | " + Utilities.StopwatchStop(sw), ReportLevelType.WARNING);
          return new Dictionary<string, int>();
        }

        // With the ConversationID scheme every match gets the same weight, set by how many
        // distinct GUIDs matched.
        Dictionary<string, int> locationGuidsAndValue = CalculateLocationGuidsWeightValue(matches, LocationGuidMethodType.ConversationID);

        string locationGuidString = BuildLocationGuidAndValueString(locationGuidsAndValue);

        // Once timed by StopwatchStop, the stopwatch is not read again in this method.
        if(enableDetailedLogging)
        {
          SuggestionsLogger.Instance.Log(string.Format(@"(Conversation ID): Found {0} matches - {1}", locationGuidsAndValue.Count, locationGuidString), conversationId + " | " + Utilities.StopwatchStop(sw));
        }
        else
        {
          SuggestionsLogger.Instance.Log(string.Format(@"(Conversation ID): Found {0} matches", locationGuidsAndValue.Count), conversationId + " | " + Utilities.StopwatchStop(sw));
        }

        return locationGuidsAndValue;
      }
      catch(Exception ex)
      {
        // The stopwatch is stopped but its timing is not logged; the exception goes out as a
        // warning and the method falls through to return an empty map.
        Utilities.StopwatchStop(sw);
        SuggestionsLogger.Instance.Log(@"Unhandled exception in getting conversationid suggestion: " + conversationId, ex, ReportLevelType.WARNING);
      }

      return new Dictionary<string, int>();
    }

    /// <summary>
    /// Tries three matching tiers in order: identical, partial and split-word. The first tier that
    /// finds anything wins, and its result is returned sorted by weight, highest first. A null
    /// subject fails on ToLower and ends in the catch block with an empty result.
    /// </summary>
    public Dictionary<string, int> GetLocationGuidFromSubject(string subject)
    {
      Stopwatch sw = Utilities.StopwatchStart();

      try
      {
        // Lowercasing happens here, so the tiers below only lowercase the descriptions. For
        // example, "Re: budget review for budget" becomes the tokens "budget" and "review" and
        // then the subject "budget review".
        List<string> finalSubjectLineWords = RemoveStopWordsFromSubjectLine(subject.ToLower());
        subject = RemovePunctuationFromWordList(finalSubjectLineWords);

        //If message is blank
        if(string.IsNullOrWhiteSpace(subject))
        {
          SuggestionsLogger.Instance.Log(@"(Subject): Subject message has no unique text after removing stop words", Utilities.StopwatchStop(sw));
          return new Dictionary<string, int>();
        }

        #region Step 1: Try And Find An Identical Match

        // Identical matches weigh 8 each. Once any are found, the partial and split-word tiers are
        // skipped.
        Dictionary<string, int> locationGuidsAndValues = GetLocationGuidsAndValuesByIdenticalMatches(subject);

        //If there is a match
        if(locationGuidsAndValues.Any())
        {
          string locationGuidString = BuildLocationGuidAndValueString(locationGuidsAndValues);
          string stopWatcher = Utilities.StopwatchStop(sw);

          if(enableDetailedLogging)
          {
            SuggestionsLogger.Instance.Log(string.Format(@"(Subject): Found {0} identical matches - {1}", locationGuidsAndValues.Count, locationGuidString), stopWatcher);
          }
          else
          {
            SuggestionsLogger.Instance.Log(string.Format(@"(Subject): Found {0} identical matches", locationGuidsAndValues.Count), stopWatcher);
          }

          SuggestionsLogger.Instance.Log(@"(Subject): Skip - Partial and Split Word matches", stopWatcher);
          return locationGuidsAndValues.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
        }
        else
        {
          SuggestionsLogger.Instance.Log(@"(Subject): Found 0 identical matches", Utilities.StopwatchStop(sw));
        }

        #endregion

        #region Step 2: Try and Find A Partial Match

        // Restarted so that each tier's log line carries only its own time.
        Utilities.StopwatchRestart(sw);

        // Partial matches weigh 6 each and, when present, stop the split-word tier.
        locationGuidsAndValues = GetLocationGuidsAndValuesByPartialMatches(subject);

        //If there is a match
        if(locationGuidsAndValues.Any())
        {
          string locationGuidString = BuildLocationGuidAndValueString(locationGuidsAndValues);
          string stopWatcher = Utilities.StopwatchStop(sw);

          if(enableDetailedLogging)
          {
            SuggestionsLogger.Instance.Log(string.Format(@"(Subject): Found {0} partial matches - {1}", locationGuidsAndValues.Count, locationGuidString), stopWatcher);
          }
          else
          {
            SuggestionsLogger.Instance.Log(string.Format(@"(Subject): Found {0} partial matches", locationGuidsAndValues.Count), stopWatcher);
          }

          SuggestionsLogger.Instance.Log(@"(Subject): Skip - Split Word matches", stopWatcher);
          return locationGuidsAndValues.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
        }
        else
        {
          SuggestionsLogger.Instance.Log(@"(Subject): Found 0 partial matches", Utilities.StopwatchStop(sw));
        }

        #endregion

        #region Step 3: Look For Matches On Split Words

        Utilities.StopwatchRestart(sw);

        // Last tier: weights from single words, which are merged and may add up for a location
        // that matches several words.
        locationGuidsAndValues = GetLocationGuidsAndValuesBySubjectSplitWords(subject);

        //if match
        if(locationGuidsAndValues.Any())
        {
          string locationGuidString = BuildLocationGuidAndValueString(locationGuidsAndValues);

          if(enableDetailedLogging)
          {
            SuggestionsLogger.Instance.Log(string.Format(@"(Subject): Found {0} split words matches - {1}", locationGuidsAndValues.Count, locationGuidString), Utilities.StopwatchStop(sw));
          }
          else
          {
            SuggestionsLogger.Instance.Log(string.Format(@"(Subject): Found {0} split words matches", locationGuidsAndValues.Count), Utilities.StopwatchStop(sw));
          }

          return locationGuidsAndValues.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
        }
        else
        {
          SuggestionsLogger.Instance.Log(@"(Subject): Found 0 split word matches", Utilities.StopwatchStop(sw));
        }

        #endregion
      }
      catch(Exception ex)
      {
        Utilities.StopwatchStop(sw);

        // By the time this runs, subject may already hold the cleaned text, so the log can show
        // that rather than the original subject.
        SuggestionsLogger.Instance.Log(@"Unhandled exception in getting subject suggestion: " + subject, ex, ReportLevelType.WARNING);
      }

      return new Dictionary<string, int>();
    }

    /// <summary>
    /// Looks up the active stores for the given contacts and ranks their store GUIDs by how often
    /// they occur. Only the top three count, with weights 6, 3 and 1.
    /// </summary>
    public Dictionary<string, int> GetLocationGuidFromRecipient(List<string> recipients)
    {
      Stopwatch sw = Utilities.StopwatchStart();

      try
      {
        //Get the correct active stores
        List<Dictionary<string, object>> activeStoresForContacts = new List<Dictionary<string, object>>();
        List<string> storeGuids = new List<string>();
        using(Stores stores = new Stores())
        {
          // The Stores object is disposed straight after this one call. The cast throws if the
          // call returns another type; that exception is caught below like any other.
          activeStoresForContacts = ((List<Dictionary<string, object>>)stores.GetActiveStoresForContacts(recipients.AsReadOnly(), "msg")).ToList();
        }

        if(!activeStoresForContacts.Any())
        {
          SuggestionsLogger.Instance.Log(@"(Recipient/Sender): Found 0 active stores for contacts", Utilities.StopwatchStop(sw));
          return new Dictionary<string, int>();
        }

        foreach(Dictionary<string, object> activeStoreForContact in activeStoresForContacts)
        {
          // A GUID occurs once per returned row, so a store listed for several contacts is counted
          // several times and ranks higher.
          storeGuids.Add(activeStoreForContact["store_guid"].ToString());
        }

        // For example, store GUIDs [X, Y, X, Z, W] group to X=2, Y=1, Z=1 and W=1, giving X=6, Y=3
        // and Z=1, with W dropped.
        Dictionary<string, int> locationGuidsAndValue = CalculateLocationGuidsWeightValue(storeGuids, LocationGuidMethodType.Recipient_Sender);

        string locationGuidString = BuildLocationGuidAndValueString(locationGuidsAndValue);

        if(enableDetailedLogging)
        {
          SuggestionsLogger.Instance.Log(string.Format(@"(Recipient/Sender): Found {0} matches - {1}", locationGuidsAndValue.Count, locationGuidString), Utilities.StopwatchStop(sw));
        }
        else
        {
          SuggestionsLogger.Instance.Log(string.Format(@"(Recipient/Sender): Found {0} matches", locationGuidsAndValue.Count), Utilities.StopwatchStop(sw));
        }

        return locationGuidsAndValue;
      }
      catch(Exception ex)
      {
        Utilities.StopwatchStop(sw);
        SuggestionsLogger.Instance.Log(@"Unhandled exception in getting recipient/sender suggestion: " + recipients, ex, ReportLevelType.WARNING);
      }

      return new Dictionary<string, int>();
    }

    /// <summary>
    /// Asks the content-similarity helper for locations that suit the body text. Only the two most
    /// frequent GUIDs it returns are kept, weighted 2 and 1.
    /// </summary>
    public Dictionary<string, int> GetLocationGuidFromBody(string body)
    {
      Stopwatch sw = Utilities.StopwatchStart();

      try
      {
        // int.MaxValue is passed through unchanged to the helper's second parameter.
        ContentSimilarityHelper contentSimilarityHelper = new ContentSimilarityHelper(index, int.MaxValue, locationManager);
        List<string> suggestedLocationGuids = contentSimilarityHelper.GetBestContentBasedSuggestedLocations(body);

        //No suggestions were found
        if(!suggestedLocationGuids.Any())
        {
          SuggestionsLogger.Instance.Log(@"(Body): Found 0 suggested locations", Utilities.StopwatchStop(sw));
          return new Dictionary<string, int>();
        }

        // On a tie in frequency the helper's order decides, because GroupBy keeps the order of
        // first appearance and OrderByDescending is a stable sort.
        Dictionary<string, int> locationGuidsAndValue = CalculateLocationGuidsWeightValue(suggestedLocationGuids, LocationGuidMethodType.Body);

        string locationGuidString = BuildLocationGuidAndValueString(locationGuidsAndValue);

        if(enableDetailedLogging)
        {
          SuggestionsLogger.Instance.Log(string.Format("(Body): Found {0} matches - {1}", locationGuidsAndValue.Count, locationGuidString), Utilities.StopwatchStop(sw));
        }
        else
        {
          SuggestionsLogger.Instance.Log(string.Format("(Body): Found {0} matches", locationGuidsAndValue.Count), Utilities.StopwatchStop(sw));
        }

        //Found a valid suggestion
        return locationGuidsAndValue;
      }
      catch(Exception ex)
      {
        Utilities.StopwatchStop(sw);
        SuggestionsLogger.Instance.Log(@"Unhandled exception in getting body suggestion: " + body, ex, ReportLevelType.WARNING);
      }

      return new Dictionary<string, int>();
    }

    /// <summary>
    /// Sums weights per GUID across the maps, for example {A:8} and {A:6, B:3} give {A:14, B:3}. An
    /// empty list gives an empty map.
    /// </summary>
    public Dictionary<string, int> MergeLocationGuidsAndValues(List<Dictionary<string, int>> locationGuidsAndValuesList)
    {
      //Merges the value from subject, from, content and sent date for all suggestions
      Dictionary<string, int> locationGuidsAndValues = new Dictionary<string, int>();

      foreach(Dictionary<string, int> locationGuidsAndValue in locationGuidsAndValuesList)
      {
        foreach(KeyValuePair<string, int> locationGuidAndValue in locationGuidsAndValue)
        {
          if(locationGuidsAndValues.ContainsKey(locationGuidAndValue.Key))
          {
            locationGuidsAndValues[locationGuidAndValue.Key] = locationGuidsAndValues[locationGuidAndValue.Key] + locationGuidAndValue.Value;
          }
          else
          {
            locationGuidsAndValues.Add(locationGuidAndValue.Key, locationGuidAndValue.Value);
          }
        }
      }

      return locationGuidsAndValues;
    }

    /// <summary>
    /// Formats entries as "guid (weight)", separated by ", ", and removes the trailing separator.
    /// An empty map would make Remove start at -2 and throw ArgumentOutOfRangeException; every
    /// caller here passes a map that is not empty.
    /// </summary>
    public string BuildLocationGuidAndValueString(Dictionary<string, int> locationGuidsAndValues)
    {
      StringBuilder locationGuidString = new StringBuilder();

      foreach(KeyValuePair<string, int> locationGuidsAndValue in locationGuidsAndValues)
      {
        locationGuidString.Append(string.Format(@"{0} ({1}), ", locationGuidsAndValue.Key, locationGuidsAndValue.Value));
      }

      //Returns a string minus the last 2 characters --> ', '
      return locationGuidString.ToString().Remove(locationGuidString.Length - 2, 2);
    }

    public string GetLocationDescriptionFromGuid(string guid)
    {
      // Reads locationManager directly instead of the cache, and returns null when no location has
      // that GUID.
      FilingLocation filingLocation = locationManager.AllLocations.FirstOrDefault(x => x.Guid == guid);

      if(filingLocation == null)
      {
        return null;
      }

      return filingLocation.Description;
    }

    #region Private Methods

    #region GetLocationGuidFromSubject

    /// <summary>
    /// Needs at least two space-separated words, so a one-word subject never matches a description
    /// exactly. The cleaned, lowercased subject is compared with each lowercased description.
    /// </summary>
    private Dictionary<string, int> GetLocationGuidsAndValuesByIdenticalMatches(string subject)
    {
      if(subject.Split(' ').Length < 2)
      {
        return new Dictionary<string, int>();
      }

      // Descriptions are lowercased but otherwise used as cached, so only those that were rebuilt
      // for punctuation have their punctuation cleaned like the subject.
      List<string> descriptionMatches = AllLocations.Where(x => x.Description.ToLower() == subject).Select(x => x.Guid).ToList();

      if(!descriptionMatches.Any())
      {
        return new Dictionary<string, int>();
      }

      return CalculateLocationGuidsWeightValue(descriptionMatches, LocationGuidMethodType.Subject_Identical);
    }

    /// <summary>
    /// Matches either way round: a description that contains the subject, or a subject that
    /// contains a description, for example "alpha tower phase 2" contains "Alpha Tower".
    /// </summary>
    private Dictionary<string, int> GetLocationGuidsAndValuesByPartialMatches(string subject)
    {
      if(subject.Split(' ').Length < 2)
      {
        return new Dictionary<string, int>();
      }

      // One-word descriptions are left out, so a short common word in the subject cannot pull in
      // every single-word location.
      List<FilingLocation> onlyLocationsWithTwoOrMoreWords = AllLocations.Where(x => x.Description.Split(' ').Length > 1).ToList();

      //Descriptions that contains subject
      List<string> descriptionContainsSubject = onlyLocationsWithTwoOrMoreWords.Where(x => x.Description.ToLower().Contains(subject)).Select(x => x.Guid).ToList();

      //Subject that contains description
      List<string> subjectContainsDescription = onlyLocationsWithTwoOrMoreWords.Where(x => subject.Contains(x.Description.ToLower())).Select(x => x.Guid).ToList();

      // Union drops the GUIDs found by both tests, so each location weighs 6 once.
      List<string> allMatchingLocationGuids = descriptionContainsSubject.Union(subjectContainsDescription).ToList();

      if(!allMatchingLocationGuids.Any())
      {
        return new Dictionary<string, int>();
      }

      return CalculateLocationGuidsWeightValue(allMatchingLocationGuids, LocationGuidMethodType.Subject_Partial);
    }

    /// <summary>
    /// For each word, finds locations whose lowercased description holds that word as a whole
    /// space- or edge-delimited token. The word is then sorted into one of three buckets by its
    /// shape, and each bucket is weighted with its own scheme before the buckets are summed.
    /// </summary>
    private Dictionary<string, int> GetLocationGuidsAndValuesBySubjectSplitWords(string subject)
    {
      // The subject is already space-joined, so this mostly just splits it back into its words.
      string[] splittedSubject = Regex.Split(subject, @"[^a-zA-Z0-9-:.#&]+");

      List<string> matchingProjectCodeLocationGuids = new List<string>();
      List<string> matchingDigitOnlyLocationGuids = new List<string>();
      List<string> matchingLettersOrDigitLocationGuids = new List<string>();

      //Descriptions that contains subject
      foreach(string word in splittedSubject)
      {
        //get set of Guids that contain the current word in location description
        List<string> matchingLocationGuids = AllLocations.Where(x => Regex.IsMatch(x.Description.ToLower(), string.Format(@"(^|\s){0}(\s|$)", word))).Select(x => x.Guid).ToList();

        if(!matchingLocationGuids.Any())
        {
          continue;
        }

        //If the word only contains letters
        if(word.All(char.IsLetter) && word.Length >= 3)
        {
          // Words of three or more letters only. Repeats count here, so a location matched by
          // several words gets up to 3.
          matchingLettersOrDigitLocationGuids.AddRange(matchingLocationGuids);
        }
        //If the word only contains digits
        else if(word.All(char.IsDigit))
        {
          // A run of digits too long for int throws OverflowException, which ends the whole
          // subject lookup in its catch block with an empty result.
          int integer = int.Parse(word);

          //The year of that project e.g. "2007"
          if(integer > UserSettings.SubjectIndexedMaximumDigit)
          {
            // Numbers above the configured UserSettings.SubjectIndexedMaximumDigit go to the
            // digit-only bucket, weighted 6.
            matchingDigitOnlyLocationGuids.AddRange(matchingLocationGuids);
          }
          //Is a year, or project code (YYYY) e.g. "0711"
          else if(integer >= 100 && integer <= 2049)
          {
            // Smaller numbers count only in the range 100 to 2049, so "0711" counts as 711.
            // Anything below 100 is ignored.
            matchingLettersOrDigitLocationGuids.AddRange(matchingLocationGuids);
          }
        }
        //If the word contains any letter
        else if(word.Any(char.IsLetter))
        {
          //If the word contains any punctuation remove that word and 3 char minimum
          if(word.Any(w => !char.IsLetterOrDigit(w)) && word.Length >= 3)
          {
            // Letters mixed with punctuation end here and never reach the project-code test below,
            // so "ab-12" lands in the letters bucket.
            matchingLettersOrDigitLocationGuids.AddRange(matchingLocationGuids);
            continue;
          }
        }
        //If the word contains any digit
        else if(word.Any(char.IsDigit))
        {
          //If the word contains any punctuation remove that word and 4 char minimum
          if(word.Any(w => !char.IsLetterOrDigit(w)) && word.Length >= 4)
          {
            // A digit word with punctuation and at least four characters, such as "07-11", counts
            // as a project code.
            matchingProjectCodeLocationGuids.AddRange(matchingLocationGuids);
            continue;
          }
        }
        //If the word contains any digit and letter
        if(word.Any(char.IsLetter) && word.Any(char.IsDigit) && word.Length >= 4)
        {
          // Reached by letter-and-digit words without punctuation, such as "ab12". Project codes
          // weigh 8 per location however many codes match it.
          matchingProjectCodeLocationGuids.AddRange(matchingLocationGuids);
        }
        //If the word contains a letter, digit and any punctuation symbol like hyphen
        else if(word.Any(char.IsLetter) && word.Any(char.IsDigit) && word.Any(w => !char.IsLetterOrDigit(w) && word.Length >= 4))
        {
          matchingProjectCodeLocationGuids.AddRange(matchingLocationGuids);
        }
      }

      // Nothing is returned when no word matched, even though the three weight calls below would
      // each give an empty map.
      if(!matchingProjectCodeLocationGuids.Any() && !matchingLettersOrDigitLocationGuids.Any() && !matchingDigitOnlyLocationGuids.Any())
      {
        return new Dictionary<string, int>();
      }

      List<Dictionary<string, int>> locationGuidAndWeightValues = new List<Dictionary<string, int>>();

      locationGuidAndWeightValues.Add(CalculateLocationGuidsWeightValue(matchingProjectCodeLocationGuids, LocationGuidMethodType.Subject_Split_ProjectCodes));
      locationGuidAndWeightValues.Add(CalculateLocationGuidsWeightValue(matchingLettersOrDigitLocationGuids, LocationGuidMethodType.Subject_Split_LettersOrDigits));
      locationGuidAndWeightValues.Add(CalculateLocationGuidsWeightValue(matchingDigitOnlyLocationGuids, LocationGuidMethodType.Subject_Split_Only_Digits));

      // For example, assuming 711 does not exceed the setting, "alpha 0711 ab12" against "Alpha
      // 0711 AB12 Fitout" puts the location twice in the letters bucket, for 2, and once in the
      // codes bucket, for 8, a total of 10.
      return MergeLocationGuidsAndValues(locationGuidAndWeightValues).OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
    }

    /// <summary>
    /// Calculates the frequency of guid occurances in a list
    /// </summary>
    /// <param name="locationGuidList">List of guids</param>
    /// <param name="methodType"></param>
    /// <returns></returns>
    private Dictionary<string, int> CalculateLocationGuidsWeightValue(List<string> locationGuidList, LocationGuidMethodType methodType)
    {
      // Every weighting scheme depends on at least one GUID, so empty input returns early.
      if(!locationGuidList.Any())
      {
        return new Dictionary<string, int>();
      }

      // Groups equal GUIDs and orders the groups by count, highest first. Ties keep their
      // first-appearance order, which is what the rank-based schemes use.
      var locationGuidsByFrequency = locationGuidList.GroupBy(x => x).Select(group => new
                                                                        {
                                                                          Guid = group.Key,
                                                                          Count = group.Count()
                                                                        }).OrderByDescending(x => x.Count).ToList();

      Dictionary<string, int> locationGuidsAndWeightValue = new Dictionary<string, int>();

      //Default values!!
      int value = 0;
      // One-based rank in frequency order, used only by the Recipient_Sender and Body schemes.
      int currentRankCount = 1;

      // A method type that matches none of the branches leaves value at its starting 0 for every
      // GUID.
      foreach(dynamic locationGuidByFrequency in locationGuidsByFrequency)
      {
        //This sets my weight scheme
        if(methodType == Enums.LocationGuidMethodType.ConversationID)
        {
          // This reads the Count of the whole list, the number of distinct GUIDs, not the count of
          // one group. So 1 GUID gets 8, 2 GUIDs get 6 each and 3 or more get 1 each.
          if(locationGuidsByFrequency.Count == 1)
          {
            value = 8;
          }
          else if(locationGuidsByFrequency.Count == 2)
          {
            value = 6;
          }
          else if(locationGuidsByFrequency.Count >= 3)
          {
            value = 1;
          }
          else
          {
            value = 0;
          }
        }
        else if(methodType == Enums.LocationGuidMethodType.Subject_Identical || methodType == Enums.LocationGuidMethodType.Subject_Split_ProjectCodes)
        {
          value = 8;
        }
        else if(methodType == Enums.LocationGuidMethodType.Subject_Partial || methodType == Enums.LocationGuidMethodType.Subject_Split_Only_Digits)
        {
          value = 6;
        }
        else if(methodType == Enums.LocationGuidMethodType.Subject_Split_LettersOrDigits)
        {
          // Uses this GUID's own count: 1, 2, and 3 or more occurrences give 1, 2 and 3.
          if(locationGuidByFrequency.Count == 1)
          {
            value = 1;
          }
          else if(locationGuidByFrequency.Count == 2)
          {
            value = 2;
          }
          else if(locationGuidByFrequency.Count >= 3)
          {
            value = 3;
          }
          else
          {
            value = 0;
          }
        }
        else if(methodType == Enums.LocationGuidMethodType.Recipient_Sender)
        {
          //Switch on ranking
          if(currentRankCount == 1)
          {
            // Rank-based weighting: after the third GUID the loop stops, so lower-ranked GUIDs are
            // left out of the result entirely.
            value = 6;
          }
          else if(currentRankCount == 2)
          {
            value = 3;
          }
          else if(currentRankCount == 3)
          {
            value = 1;
          }
          else
          {
            break;
          }
        }
        else if(methodType == Enums.LocationGuidMethodType.Body)
        {
          // Only the top two ranks are kept, weighted 2 and 1.
          if(currentRankCount == 1)
          {
            value = 2;
          }
          else if(currentRankCount == 2)
          {
            value = 1;
          }
          else
          {
            break;
          }
        }

        // Keys come from GroupBy and are therefore distinct, so Add never meets a duplicate.
        locationGuidsAndWeightValue.Add(locationGuidByFrequency.Guid, value);

        currentRankCount++;
      }

      return locationGuidsAndWeightValue;
    }

    /// <summary>
    /// Removes all the stop words from the subject line
    /// </summary>
    /// <param name="subject"></param>
    /// <returns></returns>
    private List<string> RemoveStopWordsFromSubjectLine(string subject)
    {
      //Split the subject line then remove the unwanted words
      HashSet<string> stopWords = StopWords();

      // Except also removes duplicates, so a repeated word is kept only once, at its first
      // position. ':' belongs to the kept characters, which is how tokens such as "re:" stay whole
      // and can match the stop-word entries.
      List<string> finalSubjectLineWords = Regex.Split(subject, @"[^a-zA-Z0-9-:#&.]+").ToList().Except(stopWords).ToList();
      // Removes tokens made only of kept symbols, such as "--" or "#", and then the empty tokens
      // left at the edges by Regex.Split.
      finalSubjectLineWords.RemoveAll(x => x.All(word => !char.IsLetterOrDigit(word)));
      finalSubjectLineWords.RemoveAll(x => string.IsNullOrWhiteSpace(x));

      return finalSubjectLineWords;
    }

    /// <summary>
    /// Adds the word to a string and trims punctuation
    /// </summary>
    /// <param name="wordList"></param>
    /// <returns></returns>
    private string RemovePunctuationFromWordList(List<string> wordList)
    {
      // Trimming can leave a word empty; the join then gives double spaces, which the Replace
      // below collapses.
      List<string> trimmedString = new List<string>();
      for(int i = 0; i < wordList.Count; i++)
      {
        trimmedString.Add(TrimPunctuationStartAndEnd(wordList[i]));
      }

      //Remove any double spacing
      return Regex.Replace(string.Join(" ", trimmedString), @"\s+", " ").Trim();
    }

    /// <summary>
    /// Removes leading and trailing punctuation but keeps a leading '#', so "(#42)." becomes "#42".
    /// Its callers have already dropped tokens with no letter or digit.
    /// </summary>
    private string TrimPunctuationStartAndEnd(string value)
    {
      int left = 0;
      for(int i = 0; i < value.Length; i++)
      {
        // '#' stops only the leading scan; at the end it is trimmed like any other punctuation, so
        // "#a#" becomes "#a".
        if(!Char.IsPunctuation(value[i]) || value[i] == '#')
        {
          break;
        }
        left++;
      }

      int right = 0;
      for(int i = value.Length - 1; i >= 0; i--)
      {
        if(!Char.IsPunctuation(value[i]))
        {
          break;
        }
        right++;
      }

      if(left == 0 && right == 0)
      {
        return value; // Return original if nothing was trimmed
      }

      // When every character is punctuation and none of them is '#', both scans cover the whole
      // word and the result is empty.
      if(left == value.Length && right == value.Length)
      {
        return ""; // Return empty if we trimmed all chars
      }

      // Keeps the middle part: for "(#42)." the left count is 1 and the right count is 2, so the
      // substring starts at index 1 with length 6 - 2 - 1 = 3.
      return value.Substring(left, value.Length - right - left);
    }

    /// <summary>
    /// Used only to decide whether a description needs rebuilding. A new array is created on every
    /// call, and string.Contains compares each entry ordinally.
    /// </summary>
    private string[] PunctuationSet()
    {
      return new[] { "\"", @"|", @"!", @"$", @"%", @"/", @"(", @")", @"=", @"?", @"»", @"«", @"@", @"£", @"§", @"€", @"{", @"}", @";", @"'", @"<", @">", @"_" };
    }

    /// <summary>
    /// A new set is built on every call. Entries are lowercase and are matched against the
    /// lowercased subject tokens.
    /// </summary>
    private HashSet<string> StopWords()
    {
      return new HashSet<string> { "themselves", "yourselves", "shouldn't", "ourselves", "couldn't", "wouldn't", "yourself", "regards", "further", "through", "between", "against", "because", "where's", "there's", "mustn't", "doesn't", "haven't", "weren't", "they'll", "they've", "they're", "herself", "himself", "please", "before", "during", "when's", "here's", "what's", "that's", "cannot", "shan't", "didn't", "hadn't", "hasn't", "wasn't", "aren't", "she'll", "you'll", "they'd", "you've", "you're", "should", "having", "theirs", "itself", "myself", "other", "where", "there", "again", "under", "below", "above", "after", "about", "while", "until", "how's", "why's", "who's", "let's", "can't", "won't", "don't", "isn't", "we'll", "he'll", "she'd", "you'd", "we've", "we're", "she's", "ought", "could", "would", "doing", "being", "those", "these", "which", "their", "yours", "very", "than", "same", "only", "such", "some", "most", "more", "each", "both", "when", "here", "once", "then", "over", "down", "from", "into", "with", "i'll", "we'd", "he'd", "i've", "it's", "he's", "does", "have", "been", "were", "that", "this", "whom", "what", "them", "they", "hers", "your", "ours", "http", "can", "too", "own", "not", "nor", "few", "any", "all", "how", "why", "off", "out", "for", "but", "and", "the", "i'd", "i'm", "did", "had", "has", "was", "are", "who", "its", "her", "she", "his", "him", "you", "our", "cc", "us", "so", "no", "on", "in", "up", "to", "by", "at", "of", "as", "or", "if", "an", "do", "be", "is", "am", "it", "he", "we", "my", "me", "a", "i", "fw", "fwd", "re", "fw:", "fwd:", "re:" };
    }

    #endregion

    #endregion
  }
}
