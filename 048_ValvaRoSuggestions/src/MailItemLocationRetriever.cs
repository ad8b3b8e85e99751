/*
 * Suggests filing location guids for one mail item by running several concurrent lookups and
 * keeping the highest-scoring locations. The index, location manager and guid repository are
 * process-wide statics created on first use, so every retriever instance shares them. Initalise
 * can supply the index up front and warms the repository with a dummy conversation lookup.
 * GetLocationGuids starts the conversation and recipient lookups, plus subject and body lookups
 * when filing type and user settings allow them, waits for all of them and drops empty results.
 * GetLocationGuidsOnlyWithMaximumValue then merges the scores and picks suggestions, requiring a
 * threshold for automatic filing and returning a ranked list for manual filing.
 */
using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.Locations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Diagnostics;
using System.Globalization;

namespace ValvaRo.Suggestions
{
    public class MailItemLocationRetriever
    {
        #region Fields

        private static readonly object queryRunnerWarmUp = new object();

        /// <summary>
        /// Set by Initalise or created on first read of Index, then shared by all instances.
        /// </summary>
        private static Cyredor.Search.Index localIndex = null;

        private static FilingLocationManager<FilingLocation> localLocationManager = null;

        private readonly MailItemFilingInformation mailItemFilingInformation;

        private static LocationGuidRepository locationGuidRepository;

        /// <summary>
        /// Null until EnableDetailedLogging is first read; after that the cached answer is reused
        /// and later registry changes are not seen.
        /// </summary>
        private static bool? enableDetailedLogging = null;

        #endregion

        /// <summary>
        /// Initializes a new instance of the MailItemLocationRetriever class.
        /// </summary>
        public MailItemLocationRetriever(MailItemFilingInformation mailItemFilingInformation)
        {
            this.mailItemFilingInformation = mailItemFilingInformation;
            // Each new retriever refreshes the shared location manager before it can be queried,
            // creating the manager first if it does not exist yet.
            LocationManager.Refresh();
        }

        #region Properties


        /// <summary>
        /// For the supplied index to be the one handed to the repository, this must run before the
        /// repository is first built, because LocationGuidRepository reads Index only when it
        /// creates the repository.
        /// </summary>
        public static void Initalise(Cyredor.Search.Index index)
        {
            localIndex = index;
            LocationManager.Refresh();
            localIndex.RefreshSearcher();
            // Make trial (warmup) run to ensure that Searcher in query runner
            // is created at this stage rather than during a filing test
            LocationGuidRepository.GetLocationGuidFromConversationID("warmup", Enums.FilingType.AutoFiling);
        }

        public static bool EnableDetailedLogging
        {
            get
            {
                // Verbosity defaults to 1 when the registry holds none, so detailed logging is on
                // only for a stored level of 5 or more, e.g. 5 gives true and 4 gives false.
                if(!enableDetailedLogging.HasValue)
                {
                    if(Utilities.GetSuggestionVerbosityRegistryKey() >= 5)
                    {
                        enableDetailedLogging = true;
                    }
                    else
                    {
                        enableDetailedLogging = false;
                    }
                }

                return enableDetailedLogging.Value;
            }
        }

        private static LocationGuidRepository LocationGuidRepository
        {
            get
            {
                if (locationGuidRepository == null)
                {
                    SuggestionsLogger.Instance.Log("Creating location guid repository", string.Empty, ReportLevelType.Debug);
                    // Construction reads Index and LocationManager, creating either if missing,
                    // and fixes the detailed-logging flag as it stands at this moment.
                    locationGuidRepository = new LocationGuidRepository(Index, LocationManager, EnableDetailedLogging);
                }
                return locationGuidRepository;
            }
        }

        private static Cyredor.Search.Index Index
        {
            get
            {
                if (localIndex == null)
                {
                    SuggestionsLogger.Instance.Log("Creating Index", string.Empty, ReportLevelType.Debug);
                    localIndex = ValvaRo.Search.Utilities.Index.Create();
                }
                return localIndex;
            }
        }

        private static FilingLocationManager<FilingLocation> LocationManager
        {
            get
            {
                if (localLocationManager == null)
                {
                    SuggestionsLogger.Instance.Log("Creating filing locations manager", string.Empty, ReportLevelType.Debug);
                    // The separator map is built from the user settings as they are read at this
                    // moment only.
                    localLocationManager = new FilingLocationManager<FilingLocation>(GetFolderSeparators(), true);
                }
                return localLocationManager;
            }
        }

        public static object QueryRunnerWarmUp
        {
            get
            {
                return queryRunnerWarmUp;
            }
        }

        #endregion

        public List<string> GetLocationGuids(Enums.FilingType filingType)
        {
            Stopwatch w = Utilities.StopwatchStart();

            SuggestionsLogger.Instance.Log("GetLocationGuids (START) - " + mailItemFilingInformation.Subject, mailItemFilingInformation.EntryID, ReportLevelType.Debug);

            // Each task yields a guid-to-score map from one matching method, in the order
            // conversation, optional subject, recipient, optional body.
            List<Task<Dictionary<string, int>>> tasks = new List<Task<Dictionary<string, int>>>();

            tasks.Add(Task<Dictionary<string, int>>.Run(() => LocationGuidRepository.GetLocationGuidFromConversationID(mailItemFilingInformation.ConversationID, filingType)));

            // Subject matching always runs for manual filing, but for automatic filing only when
            // the user setting allows it.
            if (filingType == Enums.FilingType.ManualFiling || UserSettings.AllowSubjectBasedSuggestions)
            {
                tasks.Add(Task<Dictionary<string, int>>.Run(() => LocationGuidRepository.GetLocationGuidFromSubject(mailItemFilingInformation.Subject)));
            }

            tasks.Add(Task<Dictionary<string, int>>.Run(() => LocationGuidRepository.GetLocationGuidFromRecipient(mailItemFilingInformation.Recipients)));
            if (UserSettings.AllowContentBasedSuggestions)
            {
                tasks.Add(Task<Dictionary<string, int>>.Run(() => LocationGuidRepository.GetLocationGuidFromBody(mailItemFilingInformation.Body)));
            }

            // Blocks until every lookup finishes; a lookup that throws surfaces here as an
            // AggregateException, and no suggestions are returned.
            Task.WaitAll(tasks.ToArray());

            List<Dictionary<string, int>> locationGuidsAndValuesList = new List<Dictionary<string, int>>();
            
            tasks.ForEach(x => locationGuidsAndValuesList.Add(x.Result));

            // Methods that matched nothing are dropped so the merge sees only real scores; if
            // every map is empty, an empty list is returned without ranking.
            locationGuidsAndValuesList.RemoveAll(x => x.Count == 0);

            if (!locationGuidsAndValuesList.Any())
            {
                SuggestionsLogger.Instance.Log("GetLocationGuids (FINISH) - " + mailItemFilingInformation.Subject, Utilities.StopwatchStop(w), ReportLevelType.Debug);
                return new List<string>();
            }

            List<string> locationGuids = GetLocationGuidsOnlyWithMaximumValue(locationGuidsAndValuesList, filingType);

            // An empty ranking, such as automatic filing below the threshold, returns a new empty
            // list and skips the logger flush done on the success path.
            if (!locationGuids.Any())
            {
                SuggestionsLogger.Instance.Log("GetLocationGuids (FINISH) - " + mailItemFilingInformation.Subject, Utilities.StopwatchStop(w), ReportLevelType.Debug);
                return new List<string>();
            }

            SuggestionsLogger.Instance.Log("GetLocationGuids (FINISH) - " + mailItemFilingInformation.Subject, Utilities.StopwatchStop(w), ReportLevelType.Debug);
            SuggestionsLogger.Instance.Flush();
            return locationGuids;
        }

        public string GetLocationDescriptionFromGuid(string guid)
        {
            return LocationGuidRepository.GetLocationDescriptionFromGuid(guid);
        }

        /// <summary>
        /// Merges the per-method maps and returns the guids to suggest. Example: merged scores A=5,
        /// B=5, C=2, with B used more recently than A. The top set is [A, B], which becomes [B, A]
        /// when ordered by last use. Automatic filing returns [B, A] with a threshold of 5 and an
        /// empty list with a threshold of 6. Manual filing returns [B, A, C].
        /// </summary>
        private List<string> GetLocationGuidsOnlyWithMaximumValue(List<Dictionary<string, int>> locationGuidsAndValuesList, Enums.FilingType filingType)
        {
            //order by date below for locations that have no matches and the same value
            Dictionary<string, int> locationGuidsAndValues = LocationGuidRepository.MergeLocationGuidsAndValues(locationGuidsAndValuesList)
                .OrderByDescending(x => x.Value)
                .ToDictionary(x => x.Key, x => x.Value);

            // All guids tied at the top merged score.
            List<string> allMaxLocationGuidsFromAnyMethod = locationGuidsAndValues.Where(x => x.Value == locationGuidsAndValues.Values.Max()).Select(x => x.Key).ToList();

            // Keeps only top-scoring guids that appear among the manager's used locations, most
            // recently used first; top guids that were never used are missing here and are added
            // back by the Union calls below.
            List<string> locationGuidsOrderedByLastUsedDate = LocationManager.UsedLocations.OrderByDescending(x => x.LastUsedTime).Select(x => x.Guid).Intersect(allMaxLocationGuidsFromAnyMethod).ToList();

            List<string> finalLocationGuidsSuggestions = new List<string>();

            if (filingType == Enums.FilingType.AutoFiling)
            {

                if (UserSettings.BestSuggestionThresholdValue <= locationGuidsAndValues.Values.Max())
                {
                    // Union keeps the first occurrence of each guid, so recently used top guids
                    // come first and any other top guids follow; the log names the first guid of
                    // that list.
                    finalLocationGuidsSuggestions = locationGuidsOrderedByLastUsedDate.Union(allMaxLocationGuidsFromAnyMethod).ToList();
                    SuggestionsLogger.Instance.Log(string.Format("(Total Scoring): Auto file message to {0} ({1})", finalLocationGuidsSuggestions.First(), locationGuidsAndValues.Values.Max()), string.Empty, ReportLevelType.Debug);

                }
                else
                {
                    SuggestionsLogger.Instance.Log(string.Format("(Total Scoring): Maximum location value of ({0}) does not meet the Ranking Score Threshold value of ({1})", locationGuidsAndValues.Values.Max(), UserSettings.BestSuggestionThresholdValue), string.Empty, ReportLevelType.Debug);
                }
            }
            else if (filingType == Enums.FilingType.ManualFiling)
            {
                // With a tie at the top, the recency-ordered ties lead and all other scored guids
                // follow; with a single top guid the merged order is used unchanged.
                if (allMaxLocationGuidsFromAnyMethod.Count > 1)
                {
                    finalLocationGuidsSuggestions = locationGuidsOrderedByLastUsedDate.Union(allMaxLocationGuidsFromAnyMethod).ToList().Union(locationGuidsAndValues.Keys.ToList()).ToList();
                }
                else
                {
                    finalLocationGuidsSuggestions = locationGuidsAndValues.Keys.ToList();
                }

                string locationGuidAndValueString = LocationGuidRepository.BuildLocationGuidAndValueString(locationGuidsAndValues);

                // Detailed logging adds every guid with its score to the message.
                if (EnableDetailedLogging)
                {
                    SuggestionsLogger.Instance.Log(string.Format("(Total Scoring): Found {0} best suggested location guids for manual filing - {1}", locationGuidsAndValues.Count, locationGuidAndValueString), string.Empty, ReportLevelType.Debug);
                }
                else
                {
                    SuggestionsLogger.Instance.Log(string.Format("(Total Scoring): Found {0} best suggested location guids for manual filing", locationGuidsAndValues.Count), string.Empty, ReportLevelType.Debug);
                }
            }

            return finalLocationGuidsSuggestions;
        }

        private static Dictionary<string, string> GetFolderSeparators()
        {
            // Maps each enabled filing protocol name to the separator its folder paths use; File
            // and Outlook are always present, and SharePoint alone uses '*'.
            Dictionary<string, string> folderSeperators = new Dictionary<string, string>();

            folderSeperators.Add("File", "\\");

            if (UserSettings.AllowSharePointFiling || UserSettings.AllowLegacySharePointFiling)
            {
                folderSeperators.Add("Sharepoint", "*");
            }
            folderSeperators.Add("Outlook", "\\");
            if (UserSettings.AllowProjectWiseFiling)
            {
                folderSeperators.Add("Pw", "\\");
            }
            if (UserSettings.AllowViewPointFiling)
            {
                folderSeperators.Add("Viewpoint", "\\");
            }
            if (UserSettings.AllowSynergyFiling)
            {
                folderSeperators.Add("Synergy", "\\");
            }
            if (UserSettings.AllowQuatatorFiling)
            {
                folderSeperators.Add("Quatator", "\\");
            }
            if (UserSettings.AllowProcoreFiling)
            {
                folderSeperators.Add("Procore", "\\");
            }
            if (UserSettings.AllowHuddleFiling)
            {
                folderSeperators.Add("Huddle", "\\");
            }
            if (UserSettings.AllowJsonLocationsFiling)
            {
                folderSeperators.Add("Json", "\\");
            }

            // Protocols named in the semicolon-separated disable setting are removed afterwards,
            // so disabling a protocol overrides enabling it.
            string disabledFilingProtocol = UserSettings.DisableFilingProtocols;
            if (!string.IsNullOrWhiteSpace(disabledFilingProtocol))
            {
                char[] delimiters = new char[] { ';' };
                string[] protocolList = disabledFilingProtocol.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                TextInfo myTI = CultureInfo.InvariantCulture.TextInfo;
                foreach (string currentProtocol in protocolList)
                {
                    // Trimming and invariant title-casing turn ' sharepoint ' into 'Sharepoint'
                    // and 'json' into 'Json', which match the keys added above.
                    string formattedProtocol = myTI.ToTitleCase(currentProtocol.Trim()); // cleans up any spaces around ';' 
                    if (folderSeperators.ContainsKey(formattedProtocol))
                    {
                        folderSeperators.Remove(formattedProtocol);
                    }
                    else
                    {
                        // Names that are unknown or not enabled are logged as a warning and
                        // otherwise ignored.
                        SuggestionsLogger.Instance.Log("Invalid protocol", formattedProtocol, ReportLevelType.Warning);
                    }
                }
            }
            return folderSeperators;
        }
    }
}
