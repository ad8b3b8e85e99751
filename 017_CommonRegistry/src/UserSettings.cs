using Common.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using SpecialFolder = System.Environment.SpecialFolder;
using static System.Globalization.CultureInfo;

namespace Common.Registry
{
    /// <summary>
    /// This class implements user-specific (or machine-specific, depending on installation type) settings.
    /// Values will be retrieved from the Windows Registry regardless of key/value names read; keys used to read
    /// individual values must be defined by this class.
    /// </summary>
    public static class UserSettings
    {
        /// <summary>
        /// Returns null both when the key is unset (as far as ReadString reports it) and when the
        /// registry path is unavailable. Callers must handle null rather than an empty string.
        /// </summary>
        private static string ReadMirroredString(string key)
        {
            try
            {
                // A fresh MirroredSettings is opened and disposed on every read, so each property
                // access reflects the current registry state.
                using (var regSettings = new MirroredSettings())
                {
                    return regSettings.ReadString(key);
                }
            }
            catch (RegistryPathUnavailableException)
            {
                // for compatibility reasons this method will return null by default rather than the default string.Empty
                // so if no other default has been specified, we will return null when it is not available.
                // The calling code can then choose how to handle the situation. 
                return null;
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, this one returns the supplied default when the
        /// registry path is unavailable.
        /// </summary>
        private static string ReadMirroredString(string key, string defaultValue)
        {
            try
            {
                using (var regSettings = new MirroredSettings())
                {
                    return regSettings.ReadString(key, defaultValue);
                }
            }
            catch (RegistryPathUnavailableException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Null means unset or unavailable; the properties apply their own defaults with "??".
        /// </summary>
        private static Int32? ReadMirroredInt32(string key)
        {
            try
            {
                using (var regSettings = new MirroredSettings())
                {
                    return regSettings.ReadInt32(key);
                }
            }
            catch (RegistryPathUnavailableException)
            {
                //Silent return default value.
                return default(Int32?);
            }
        }

        /// <summary>
        /// Only RegistryPathUnavailableException is caught. Any other exception from the read
        /// reaches the caller of the property.
        /// </summary>
        private static bool ReadMirroredBoolean(string key, bool defaultValue)
        {
            try
            {
                using (var regSettings = new MirroredSettings())
                {
                    return regSettings.ReadBoolean(key, defaultValue);
                }
            }
            catch (RegistryPathUnavailableException)
            {
                //Silent return default value.
                return defaultValue;
            }
        }

        /// <summary>
        /// Reports whether an administrator has locked the named setting. The given default is
        /// returned when the registry path is unavailable.
        /// </summary>
        private static bool CheckMirroredLocked(string key, bool lockedDefault)
        {
            try
            {
                using (var regSettings = new MirroredSettings())
                {
                    return regSettings.IsLocked(key, lockedDefault);
                }
            }
            catch (RegistryPathUnavailableException)
            {
                // silent return default value
                return lockedDefault;
            }
        }

        /// <summary>
        /// Locks default to unlocked when nothing can be read.
        /// </summary>
        private static bool CheckMirroredLocked(string key)
        {
            return CheckMirroredLocked(key, false);
        }

        public static string QeepUrl => ReadMirroredString("QeepUrl", "https://qeep-api.example");
        public static bool Nowmode => ReadMirroredBoolean("Nowmode", false);
        public static string NowModeTenant => ReadMirroredString("NowModeTenant", string.Empty);
        public static bool EnableNowFilerDiagnostics => ReadMirroredBoolean("EnableNowFilerDiagnostics", false);
        public static string NowFilerApiUrl => ReadMirroredString("NowFilerApiUrl", "https://api-now.valvaro.example");
        public static string WebSearchButtonText => ReadMirroredString("WebSearchButtonText", "Open the web search");
        public static bool EnableWebSearch => ReadMirroredBoolean("EnableWebSearch", false);

        public static bool AllowPstFilingOnError => ReadMirroredBoolean("AllowPstFilingOnError", false);

        /// <summary>
        /// Returns true if the registry setting EnablePstFiler is set to 1, otherwise returns false.  Defaults to false.
        /// </summary>
        public static bool EnablePstFiler => ReadMirroredBoolean("EnablePstFiler", false);

        public static bool EnableSearchMoveAndCopyLimit => ReadMirroredBoolean("EnableSearchMoveAndCopyLimit", false);

        public static bool EnableNewBatchFiler => ReadMirroredBoolean("EnableNewBatchFiler", true);

        public static bool EnableBatchFilerOnlineMAPI => ReadMirroredBoolean("EnableBatchFilerOnlineMAPI", true);

        public static bool EnableConvertOneDrivePathToSharePointUrl => ReadMirroredBoolean("EnableConvertOneDrivePathToSharePointUrl", true);

        /// <summary>
        /// An unset or unavailable value means 30.
        /// </summary>
        public static int RefreshLuceneWarmupTimer => ReadMirroredInt32("RefreshLuceneWarmupTimer") ?? 30;

        /// <summary>
        /// Returns true if the registry setting EnableInboxFolderAutoFiling is set to 1, otherwise returns false.  Defaults to false.
        /// </summary>
        public static bool EnableInboxFolderAutoFiling => ReadMirroredBoolean("EnableInboxFolderAutoFiling", false);

        //MMVSTO - VSTO - WebView2
        public static bool EnableWebview2Authentication => ReadMirroredBoolean("EnableWebview2Authentication", true);

        /// <summary>
        /// Returns true if the registry setting EnableSentItemsFolderAutoFiling is set to 1, otherwise returns false.  Defaults to false.
        /// </summary>
        public static bool EnableSentItemsFolderAutoFiling => ReadMirroredBoolean("EnableSentItemsFolderAutoFiling", false);

        /// <summary>
        /// Gets the value of the registry setting InboxFilingMessagesOlderThan.  Defaults to 5 seconds.
        /// </summary>
        public static int InboxFilingMessagesOlderThan => ReadMirroredInt32("InboxFilingMessagesOlderThan") ?? 5;

        /// <summary>
        /// Gets the value of the registry setting SentItemsFilingMessagesOlderThan.  Defaults to 5 seconds.
        /// </summary>
        public static int SentItemsFilingMessagesOlderThan => ReadMirroredInt32("SentItemsFilingMessagesOlderThan") ?? 5;

        //Indexed Subject indexing minimum digit and Maximum digits.
        public static int SubjectIndexedMinimumDigit => ReadMirroredInt32("SubjectIndexedMinimumDigit") ?? 1950;

        /// <summary>
        /// An unset value means 2050, paired with the 1950 minimum above.
        /// </summary>
        public static int SubjectIndexedMaximumDigit => ReadMirroredInt32("SubjectIndexedMaximumDigit") ?? 2050;

        /// <summary>
        /// Gets a value indicating whether the filing assistant is shown.  Defaults to true.
        /// </summary>
        public static bool ShowFilingAssistant => ReadMirroredBoolean("ShowFilingAssistant", true);

        /// <summary>
        /// Returns true if the registry setting EnableMobileNonSharepointFiling is set to 1 or null, otherwise returns false.  Defaults to true.
        /// </summary>
        public static bool EnableMobileNonSharepointFiling => ReadMirroredBoolean("EnableMobileNonSharepointFiling", true);

        /// <summary>
        /// Returns true if the registry setting AddMobileFilingApiMessageResponse is set to 1 or null, otherwise returns false.  Defaults to true.
        /// </summary>
        public static bool AddMobileFilingApiMessageResponse => ReadMirroredBoolean("AddMobileFilingApiMessageResponse", true);

        /// <summary>
        /// Gets the value of the registry setting HighRankingThresholdValue.  Defaults to 12.
        /// </summary>
        public static int HighRankingThresholdValue
        {
            get
            {
                var highRankingThreshold = 0;

                if (ReadMirroredInt32("HighRankingThresholdValue") == null)
                {
                    highRankingThreshold = 12;
                }
                else
                {
                    if (ReadMirroredInt32("HighRankingThresholdValue") <= MidRankingThresholdValue)
                    {
                        highRankingThreshold = MidRankingThresholdValue + 1;
                    }
                    else
                    {
                        highRankingThreshold = ReadMirroredInt32("HighRankingThresholdValue") ?? 12;
                    }
                }
                return highRankingThreshold;
            }
        }

        /// <summary>
        /// Gets the value of the registry setting MidRankingThresholdValue.  Defaults to 8.
        /// </summary>
        public static int MidRankingThresholdValue
        {
            get
            {
                var midRankingThreshold = 0;

                if (ReadMirroredInt32("MidRankingThresholdValue") == null)
                {
                    midRankingThreshold = 8;
                }
                else
                {
                    if (ReadMirroredInt32("MidRankingThresholdValue") >= (ReadMirroredInt32("HighRankingThresholdValue") ?? 12))
                    {
                        midRankingThreshold = (ReadMirroredInt32("HighRankingThresholdValue") ?? 12) - 1;
                    }
                    else if (ReadMirroredInt32("MidRankingThresholdValue") <= (ReadMirroredInt32("LowRankingThresholdValue") ?? 6))
                    {
                        midRankingThreshold = (ReadMirroredInt32("LowRankingThresholdValue") ?? 6) + 1;
                    }
                    else
                    {
                        midRankingThreshold = ReadMirroredInt32("MidRankingThresholdValue") ?? 8;
                    }
                }
                return midRankingThreshold;
            }
        }


        /// <summary>
        /// Gets the value of the registry setting LowRankingThresholdValue.  Defaults to 6.
        /// </summary>
        public static int LowRankingThresholdValue
        {
            get
            {
                var lowRankingThreshold = 0;

                if (ReadMirroredInt32("LowRankingThresholdValue") == null)
                {
                    lowRankingThreshold = 6;
                }
                else
                {
                    if (ReadMirroredInt32("LowRankingThresholdValue") >= MidRankingThresholdValue)
                    {
                        lowRankingThreshold = MidRankingThresholdValue - 1;
                    }
                    else
                    {
                        lowRankingThreshold = ReadMirroredInt32("LowRankingThresholdValue") ?? 6;
                    }
                }
                return lowRankingThreshold;
            }
        }

        /// <summary>
        /// Gets the value of the registry setting BestSuggestionThresholdValue.  Defaults to 12.
        /// </summary>
        public static int BestSuggestionThresholdValue => ReadMirroredInt32("BestSuggestionThresholdValue") ?? 12;

        /// <summary>
        /// True if content suggestions are permitted.
        /// </summary>
        public static bool AllowContentBasedSuggestions => ReadMirroredBoolean("AllowContentBasedSuggestions", true);

        /// <summary>
        /// True if subject suggestions are permitted.
        /// </summary>
        public static bool AllowSubjectBasedSuggestions => ReadMirroredBoolean("AllowSubjectBasedSuggestions", false);

        /// <summary>
        /// True if new suggestions algorithm should be used.
        /// </summary>
        public static bool EnableNewSuggestions => ReadMirroredBoolean("EnableNewSuggestions", true);

        /// <summary>
        /// Gets the value of the registry setting.  Defaults to false.
        /// </summary>
        public static bool EnableFilingConversation => ReadMirroredBoolean("EnableFilingConversation", false);


        /// <summary>
        /// Gets a value indicating if it is allowed or not to call external unmanaged code. 
        /// <para>
        /// This property will stop any runtime invocation that might expose ValvaRo platform/.NET Framework bridges for 
        /// interoperation with unmanaged code. In the future this flag may apply to other unmanaged calls.
        /// </para>
        /// </summary>
        public static bool AllowUnmanagedCode => ReadMirroredBoolean("AllowUnmanagedCode", true);

        /// <summary>   Gets hostname of index server. </summary>
        public static string IndexServerHostName => ReadMirroredString("IndexServerHostname");

        /// <summary>   Gets port of index server. </summary>
        public static int? IndexServerPort => ReadMirroredInt32("IndexServerPort");

        /// <summary>   Gets protocol of index server (either "remote" or "ipc"). </summary>
        public static string IndexServerProtocol => ReadMirroredString("IndexServerProtocol");

        /// <summary>   Gets categories to filter results by. </summary>
        public static string Categories => ReadMirroredString("Categories", string.Empty);


        /// <summary>
        /// Gets filing protocols the add-in will ignore. This will support ; delimited strings representing 
        /// http:, https:, sharepoint: and onenote:. The presence of one of these strings will flag the add-in to 
        /// ignore any account path that starts with the recognised protocol name.
        /// </summary>
        public static string DisableFilingProtocols => ReadMirroredString("DisableFilingProtocols");

        /// <summary>
        /// Gets skip phrases to avoid when loading the AttCheck dictionaries.
        /// This will support ; delimited strings. 
        /// </summary>
        /// <returns>Value of setting "AttCheckDontLookFor" from Registry (user/machine).</returns>
        public static string AttCheckDoNotLookFor => ReadMirroredString("AttCheckDontLookFor");

        /// <summary>
        /// Gets supported phrases to use when loading the AttCheck dictionaries.
        /// This will support ; delimited strings. 
        /// </summary>
        /// <returns>Value of setting "AttCheckLookFor" from Registry (user/machine).</returns>
        public static string AttCheckLookFor => ReadMirroredString("AttCheckLookFor");

        /// <summary>
        /// Gets tenant site for SharePoint site and document browser if supplied by user/machine,
        /// if there is no account path available to determine site.
        /// </summary>
        public static string TenantSiteForSharePointBrowser
        {
            get
            {
                var sites = ReadMirroredString("TenantSiteForSharePointBrowser");

                var isExternal = true; // default to True.
                // The external flag comes from the installation identity; the initial true only
                // matters as the compile-time initialiser.
                using (var identification = new InstallationIdentification())
                {
                    isExternal = identification.InstallationExternal;
                }

                // External installation can ignore any internal sites that are set
                if (isExternal)
                {                   
                    // External installations get exactly the configured value, which may be null
                    // when nothing is set.
                    return sites;
                }

                var cyredorSite = "https://tenant.sharepoint.example";

                // internal installations can add in the internal tenant site if
                // the external tenants have been set
                if (!string.IsNullOrEmpty(sites))
                {
                    // This is a case-insensitive substring test, not a list comparison, so the
                    // internal site is added at most once per read.
                    if (sites.IndexOf(cyredorSite, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        sites = sites + "," + cyredorSite;
                    }

                    return sites;
                }

                // An internal installation with no configured sites still gets the internal tenant
                // site instead of null or empty.
                return cyredorSite;
            }               
        }

        /// <summary>
        /// Gets list of SharePoint sites and sub sites from { SharePointBrowserSites } 
        /// setting and is displayed in SharePoint tree view.
        /// </summary>
        public static string SharePointBrowserSites => ReadMirroredString("SharePointBrowserSites");

        /// <summary>
        /// Gets a value indicating whether integration with ValvaRo in SharePoint site is enabled.
        /// This will by-pass Managed Metadata and ValvaRo metadata management.
        /// If enabled, links/Uri past into Viewpoint will be transformed to use the Uri of the docs
        /// at the time the filing occurs. This option must comply with polices developed from SharePoint (2010)
        /// administrators.
        /// </summary>
        public static bool EnableSharepointHttpRest => ReadMirroredBoolean("EnableSharepointHttpRest", false);


        /// <summary>
        /// Gets a setting value indicating whether the browsing of SharePoint structures is enabled, default is true.
        /// This value is stored in the Registry.  When set to False, browsing (querying) of SharePoint enabled folders
        /// becomes disabled. Operations such as (a) listing folders on the newly designed FiledAs Control, 
        /// (b) Content Type drop-downs, and (c) special add-in feature that requires SharePoint query will be disabled.
        /// </summary>
        public static bool EnableSharePointBrowser => ReadMirroredBoolean("EnableSharePointBrowser", true);

        /// <summary>
        /// When set to True, SharePoint location picker uses <see cref="SharePointLocationPicker"/> user control *and*
        /// the method of search is the legacy-style string matching (split query into terms, and match each term against 
        /// the description of each SharePoint site and tenant).
        /// </summary>
        public static bool LegacySharePointPickerSearch => ReadMirroredBoolean("LegacySharePointPickerSearch", false);
        /// <summary>
        /// Gets a value detailing if the Procore integration is enabled for this user. Relies on the Procore feature flag by default.
        /// </summary>
        public static bool EnableProcoreIntegration => Features.IsFeatureAllowed("Procore");

        /// <summary>
        /// Gets the number of sub-folders of the Procore discovery path that will be auto-discovered.
        /// </summary>
        public static int ProcoreDiscoveryMaxLevel => ReadMirroredInt32("ProcoreDiscoveryMaxLevel") ?? 3;

        /// <summary>
        /// Gets a flag detailing if Procore should be in Production mode or Sandbox mode. Defaults to true.
        /// </summary>
        public static bool EnableProcoreProduction => ReadMirroredBoolean("EnableProcoreProduction", true);

        /// <summary>
        /// Gets the client ID for Procore v3 authentication. Changes between Sandbox/Production modes.
        /// </summary>
        public static string ProcoreClientID
        {
            // these are not in a setting, because they cannot be changed by the user - ID & key must be registered with Procore. Having them user configurable created confusion.
            get
            {
                // The sandbox credentials are chosen only when EnableProcoreProduction is
                // explicitly false; the default is production.
                if (!EnableProcoreProduction)
                    return "<procore-sandbox-client-id>"; // NOTE internal sandbox id which might be used for demo in emulator
                return "<procore-client-id>";
            }
        }

        /// <summary>
        /// Gets the key for Procore v3 authentication. Changes between Sandbox/Production modes.
        /// </summary>
        public static string ProcoreKey
        {
            // these are not in a setting, because they cannot be changed by the user - ID & key must be registered with Procore. Having them user configurable created confusion.
            get
            {
                if (!EnableProcoreProduction)
                    return "<procore-sandbox-client-secret>"; // NOTE internal sandbox key which might be used for demo in emulator
                return "<procore-client-secret>";
            }
        }

        /// <summary>
        /// Gets the Procore authentication server. Changes between Sandbox/Production modes.
        /// </summary>
        public static string ProcoreAuthenticationUrl
        {
            get
            {
                // The authentication, API and browser URLs follow the same production flag as the
                // client id and key, so they always point to the same environment.
                if (!EnableProcoreProduction)
                    return "https://login-sandbox.procore.com";
                return "https://login.procore.com";
            }
        }

        /// <summary>
        /// Gets the Procore API server. Changes between Sandbox/Production modes.
        /// </summary>
        public static string ProcoreAPIUrl
        {
            get
            {
                if (!EnableProcoreProduction)
                    return "https://sandbox.procore.com/rest/v1.0";
                return ReadMirroredString("ProcoreAPIUrl", "https://api.procore.com/rest/v1.0");
            }
        }
        /// <summary>
        /// Gets the Procore browser URL.
        /// </summary>
        public static string ProcoreBrowserUrl
        {
            get
            {
                if (!EnableProcoreProduction)
                    return "https://sandbox.procore.com";
                return "https://app.procore.com";
            }
        }

        /// <summary>
        /// Gets a value detailing if Procore project locations are auto-discovered.
        /// </summary>
        public static bool DiscoverProcoreLocations => EnableProcoreIntegration && ReadMirroredBoolean("DiscoverProcoreLocations", false);

        /// <summary>
        /// Gets the name of the pre-defined Procore folder that will be auto-generated as a sub-folder of the project root folders found by auto-discovery.
        /// </summary>
        public static string ProcoreEmailsFolderName => ReadMirroredString("ProcoreEmailsFolderName", "Emails");

        /// <summary>
        /// Gets a value detailing if the Synergy integration is enabled for this user. Relies on the Synergy feature flag by default.
        /// </summary>
        public static bool EnableSynergyIntegration => Features.IsFeatureAllowed("Synergy");

        /// <summary>
        /// Gets a value detailing if Synergy locations are auto-discovered and if the Synergy integration is enabled for this user. Relies on the Synergy feature flag by default.
        /// </summary>
        public static bool EnableSynergyLocations => ReadMirroredBoolean("EnableSynergyLocations", false) && Features.IsFeatureAllowed("Synergy");

        /// <summary>
        /// Gets a value detailing if the cache should be used to search files within synergy locations
        /// </summary>
        public static bool EnableSynergyScanCache => ReadMirroredBoolean("EnableSynergyScanCache", true);

        /// <summary>
        /// Gets a value detailing all synergy projects will be discovered
        /// </summary>
        public static bool DiscoverAllSynergyProjects => ReadMirroredBoolean("DiscoverAllSynergyProjects", true);

        /// <summary>
        /// Gets a value detailing if the Synergy Authentication path should use a simple username/password screen or be embedded within ValvaRo
        /// </summary>
        public static bool SimpleSynergyAuthentication => ReadMirroredBoolean("SimpleSynergyAuthentication", false);

        /// <summary>
        /// Gets the Synergy API host
        /// </summary>
        public static string SynergyAPIBaseUrl => ReadMirroredString("SynergyAPIBaseUrl", "https://publicapi.totalsynergy.com");

        /// <summary>
        /// Gets the name of the pre-defined Synergy folder that will be auto-generated as a sub-folder of the project root folders found by auto-discovery.
        /// </summary>
        public static string SynergyEmailsFolderName => ReadMirroredString("SynergyEmailsFolderName", "02 Emails in / out");

      

        /// <summary>
        /// Gets the format Synergy uses for last updated times.
        /// </summary>
        public static string SynergyFileLastUpdatedFormat => ReadMirroredString("SynergyFileLastUpdatedFormat", string.Empty);

        /// <summary>
        /// Gets the maximum value for the Synergy OData $top parameter
        /// </summary>
        public static int SynergyDocumentsPageSize => ReadMirroredInt32("SynergyDocumentsPageSize") ?? 1000;

        public static bool CheckForMissingAttach => ReadMirroredBoolean("CheckForMissingAttach", false);

        /// <summary>
        /// Gets a value detailing if the quatator integration is enabled for this user. Relies on the quatator feature flag by default.
        /// </summary>
        public static bool EnableQuatatorIntegration => ReadMirroredBoolean("EnableQuatatorIntegration", false) && Features.IsFeatureAllowed("Quatator");

        /// <summary>
        /// Gets a value detailing if the Quatator integration should use the default naming pattern.
        /// </summary>
        public static bool UseQuatatorDefaultNamingPattern => ReadMirroredBoolean("UseQuatatorDefaultNamingPattern", false);

        /// <summary>
        /// Gets the Quatator API server.
        /// </summary>
        public static string QuatatorAPIUrl => ReadMirroredString("QuatatorAPIUrl", "http://api.localhost.io");

        /// <summary>
        /// Gets the name of the pre-defined Quatator folder that will be auto-generated as a sub-folder of the project root folders found by auto-discovery.
        /// </summary>
        public static string QuatatorEmailsFolderName => ReadMirroredString("QuatatorEmailsFolderName", "Email");
        public static string QuatatorFolderIntentName => ReadMirroredString("QuatatorFolderIntentName", "Email");

        /// <summary>
        /// Flag indicating if legacy SharePoint environments can still been filed to or indexed. This will correspond to SharePoint 2010 and 2007.
        /// The default is <c>false</c>.
        /// </summary>
        public static bool AllowLegacySharePointFiling => ReadMirroredBoolean("AllowLegacySharePointFiling", false);

        /// <summary>   Gets a value indicating whether the filing dialog should show forced filing options. </summary>
        public static bool ForceFilingOptions => ReadMirroredBoolean("ForceFilingOptions", false);

        /// <summary>
        /// Gets the default filing option set in administrator user interface. This value is stored in the Registry (east.exe configurator UI).
        /// </summary>
        /// <returns>The after filing option.</returns>
        public static string AfterFilingOption
        {
            get
            {
                //Default value - corresponds with DeleteOriginalMsg=0
                var defaultValue = "Move";

                //Swallow exception and return default value
                //We have no logging available at this point
                try
                {
                    using (var regSettings = new MirroredSettings())
                    {
                        //Look for new name first
                        var val = regSettings.ReadString("AfterFilingOption");
                        // The new key wins whenever it holds non-whitespace text. Null, empty or
                        // whitespace falls back to the legacy DeleteOriginalMsg value.
                        if (string.IsNullOrWhiteSpace(val))
                        {
                            //Use old name and convert 1/0 to Delete/Move
                            var intVal = regSettings.ReadInt32("DeleteOriginalMsg");
                            // With neither key set, the result is "Move".
                            if (!intVal.HasValue)
                                return defaultValue;

                            // A legacy value of 1 maps to "Delete", and any other integer,
                            // including 0, maps to "AddFileStamp". The stored AfterFilingOption
                            // string is returned without validation.
                            return (intVal.Value == 1) ? "Delete" : "AddFileStamp";
                        }

                        return val;

                    }
                }
                catch (RegistryPathUnavailableException)
                {
                    // An unavailable registry path yields the same "Move" default as an unset
                    // value.
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Gets a value that indicates if the value of AfterFilingOption is locked by the user's/machine administrator.
        /// A value of <c>true</c> means the value is locked.
        /// </summary>
        /// <returns>a value indicating if the setting is locked</returns>
        public static bool LockAfterFilingOption
        {
            get
            {
                const bool def = false;
                try
                {
                    using (var regSettings = new MirroredSettings())
                    {
                        // The lock is taken from the legacy DeleteOriginalMsg key only when
                        // AfterFilingOption is null. An empty string counts as present here,
                        // unlike the whitespace test used by AfterFilingOption.
                        if (regSettings.ReadString("AfterFilingOption") == null)
                        {
                            // Checks the lock on the legacy key so that an older locked policy
                            // still locks the option after the rename.
                            return regSettings.IsLocked("DeleteOriginalMsg", def);
                        }
                        return regSettings.IsLocked("AfterFilingOption", def);
                    }
                }
                catch (RegistryPathUnavailableException)
                {
                    return def;
                }
            }
        }

        public static bool DoubleClickFiling => ReadMirroredBoolean("DoubleClickFiling", false);

        /// <summary> 
        /// Gets a value indicating whether the filing is enforced. This value is read from the Registry.
        /// </summary>
        public static bool DisableSendOnly => ReadMirroredBoolean("EnforceFiling", false);

        /// <summary>
        /// Gets the value of FilingPrompt option.
        /// The default value is <c>false</c>.
        /// </summary>
        public static bool FilingPrompt => ReadMirroredBoolean("FilingPrompt", false);

        /// <summary>
        /// Will return the registry keys value for Meeting Request and Response Filing Prompt
        /// </summary>
        public static bool MeetingRequestandResponseFilingPrompt => ReadMirroredBoolean("MeetingRequestandResponseFilingPrompt", false);

        /// <summary>
        /// Gets email exclusion patterns that will prevent the folder selection prompt from being shown.
        /// </summary>
        public static string FilingPromptExclude => ReadMirroredString("FilingPromptExclude", "crmid");

        /// <summary>
        /// Gets pattern specifying SMTP address that will make the filing prompt automatically skip itself once prompt is
        /// displayed and email is filed as an incoming item in Inbox. For example: "@viewpoint.com|@outlook.com" patterns
        /// is supported (@ only).
        /// </summary>
        /// <returns>
        /// The <see cref="string"/> containing the pattern of recipient email that should skip the filing prompt.
        /// </returns>
        public static string FilingPromptSkipOnRecipientPattern => ReadMirroredString("FilingPromptSkipOnRecipientPattern");


        /// <summary>
        /// Gets pattern to be used when applying Save method on a Received email message.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/> containing the pattern that should skip the filing prompt.
        /// </returns>
        public static string ReceivedFilenamePattern => ReadMirroredString("ReceivedFilenamePattern");

        /// <summary>
        /// Gets the maximum length of the ViewPoint filename.
        /// </summary>
        public static int ViewPointFileNameMaximumLength => ReadMirroredInt32("ViewPointFileNameMaximumLength") ?? 100;

        /// <summary>
        /// Gets the name of mailbox that will be allowed to be filed.
        /// </summary>
        public static string AllowedMailBoxDisplayName => ReadMirroredString("AllowedMailBoxDisplayName");

        /// <summary>
        /// Gets the redirected root folder if one is set, otherwise returns <c>empty</c>.
        /// </summary>
        public static string Redirected_RootDirectory
        {
            get
            {
                // Null when the setting is absent or the registry path is unavailable. That null
                // is passed on to VerifyRedirectedDirectory and can be returned as is.
                var redirectedRoot = ReadMirroredString("Redirected_RootDirectory");
                if (!string.IsNullOrEmpty(redirectedRoot))
                {
                    // Environment variables are expanded before the PhysicalMachine check. For
                    // example, "%USERPROFILE%\Mail" becomes the full profile path.
                    redirectedRoot =
                        Environment.ExpandEnvironmentVariables(
                            redirectedRoot);
                }

                // Any exception from the registry check, including an unreadable PhysicalMachine
                // value, leaves the expanded path in place rather than failing the property.
                try
                {
                    redirectedRoot = VerifyRedirectedDirectory(redirectedRoot);
                }
                catch (Exception)
                {
                }

                return redirectedRoot;
            }
        }

        /// <summary>
        /// Gets a value detailing if the feature is allowed. Relies on the Updates feature flag by default.
        /// </summary>
        public static bool EnableCheckForUpdates => Features.IsFeatureAllowed("Updates");

        /// <summary>
        /// Gets flag indicating if the ValvaRo update will be done silently. This will take effect if silent updates have
        /// been enabled on the export.
        /// Defaults to true. Note, if you disable this then EnableCheckForUpdates must also be false for this to take effect. This is because once
        /// we remove the UI, the user will never be prompted when updates are available.
        /// </summary>
        public static bool EnableUpdateSilently => ReadMirroredBoolean("EnableUpdateSilently", true) && Features.IsFeatureAllowed("Updates");

        /// <summary>
        /// Gets flag for enabling the check for updates UI
        /// </summary>
        public static bool ShowCheckForUpdates => ReadMirroredBoolean("ShowCheckForUpdates", true) && Features.IsFeatureAllowed("Updates");


        /// <summary>
        /// Gets a setting value from registry (user/machine) indicating which ValvaRo release channel is to be used
        /// when checking for updates and downloading the best/latest release. The default channel is "standard" and will
        /// be used if not defined.
        /// </summary>
        public static string UpdatesChannel
        {
            get
            {
                var value = ReadMirroredString("UpdatesChannel");
                // An empty string is treated like an unset value, so an empty UpdatesChannel also
                // selects "standard".
                if (String.IsNullOrEmpty(value))
                {
                    return "standard";
                }

                return value;
            }
        }

        /// <summary>
        /// Gets ViewPoint REST service endpoint region.
        /// </summary>
        public static string ViewPointApiEndpointRegion => ReadMirroredString("ViewPointApiEndpointRegion");

        /// <summary>
        /// Gets the address of the ViewPoint For Projects API services.
        /// </summary>
        public static string ViewPointApiUrl => ReadMirroredString("ViewPointApiUrl", "https://apiv2.4projects.com");

        /// <summary>
        /// Gets the status to place an email in
        /// </summary>
        public static string StatusForViewPoint => ReadMirroredString("StatusForViewPoint");

        /// <summary>
        /// Gets the name of the pre-defined ViewPoint folder that will be auto-generated as a sub-folder of the project root folders found by auto-discovery.
        /// </summary>
        public static string ViewPointEmailsFolderName => ReadMirroredString("ViewPointEmailsFolderName", "Emails");

        /// <summary>
        /// Gets the number of sub-folders of the ViewPoint discovery path that will be auto-discovered.
        /// </summary>
        public static int ViewPointDiscoveryMaxLevel => ReadMirroredInt32("ViewPointDiscoveryMaxLevel") ?? 1;

        /// <summary>
        /// Gets the setting, 'SharePointTenantAdminSiteURL' maintains framework of administered Microsoft 365 cloud/site.
        /// <para>In case of Microsoft 365 or SharePoint administrator is not supplied, will fall back to default tenant admin site URL.</para>
        /// </summary>
        public static string SharePointTenantAdminSiteURL => ReadMirroredString("SharePointTenantAdminSiteURL");

        /// <summary>
        /// Gets setting to force add-in to perform update of system metadata fields of 'readOnly' attribute.
        /// <para>This is for cases where the file system may have implemented mechanism/s using 'readOnly' attribute of file system,
        /// in order to control advanced filing auto generation of 'link to file'.
        /// Since ValvaRo will by default inject value to 'readOnly' field, it is important to give freedom to readOnly attribute field
        /// and other system metadata fields. Setting default value of 'false'</para>
        /// <para>Value of field will be carried over to advanced filing when user selects 'ForceFilingOptions' and performs updates to the 'link to file' auto generation.</para>
        /// <para>When setting is set to true, this indicates that add-in will populate 'readonly-ness' and other fields metadata automatically.</para>
        /// </summary>
        //FileSystemReadOnly features
        public static bool EnableFileSystemReadOnlyAttribute => ReadMirroredBoolean("EnableFileSystemReadOnlyAttribute", false);

        /// <summary>   Gets a value indicating whether to Show the filing prompt for backfiling a new conversation. </summary>
        public static bool ConversationHistoryFilingPrompt => ReadMirroredBoolean("ConversationHistoryFilingPrompt", false);

        /// <summary>    
        /// Gets a value indicating whether the filing prompt should be shown again on if the user changes 
        /// Outlook selection.
        /// </summary>
        public static bool FilingPromptOnExplorerSelectionChange => ReadMirroredBoolean("FilingPromptOnExplorerSelectionChange", false);

        /// <summary>
        /// Get a value indicating whether the filing prompt should be shown again if the user closes a 
        /// message opened from inside the reading pane.
        /// </summary>
        public static bool FilingPromptOnCloseInspector => ReadMirroredBoolean("FilingPromptOnCloseInspector", false);

        /// <summary>   Gets a value indicating whether filing should always use advanced filing dialog. </summary>
        public static bool AlwaysFilewithAdvancedFilingDialog => ReadMirroredBoolean("AlwaysFilewithAdvancedFilingDialog", false);

        /// <summary>
        /// If set impacts the availability of the searching capability in ValvaRo.
        /// </summary>
        public static bool EnableSearch => ReadMirroredBoolean("EnableSearch", true);

        /// <summary>
        /// Use this setting to disable the new ValvaRo search UI.
        /// </summary>
        public static bool EnableNewSearchUI => ReadMirroredBoolean("EnableNewSearchUI", true);

        /// <summary>
        /// Gets a value indicating whether SocialMap is enabled. Default is false.
        /// </summary>
        public static bool DisableSocialMap => ReadMirroredBoolean("DisableSocialMap", false);

        /// <summary>
        /// Gets a value indicating whether Contact Context Menus are enabled. Default is false.
        /// </summary>
        public static bool DisableContactContextMenu => ReadMirroredBoolean("DisableContactContextMenu", false);

        public static bool EnableStartupRespawn => ReadMirroredBoolean("EnableStartupRespawn", false);
        public static int StartupRespawnMaxCounter => ReadMirroredInt32("StartupRespawnMaxCounter") ?? 5;
        public static bool AddTLSVersion12ForAddin => ReadMirroredBoolean("AddTLSVersion12ForAddin", true);

        /// <summary>
        /// Gets a setting value indicating whether the support of SharePoint metadata columns feature is enabled, default is false.
        /// <para/>
        /// This value is stored in the Registry. When set to False this allows creating and postponing new parent or referenced user column(s).
        /// When set to True, it enables Article Filing to have new Content Columns created automatically under the ValvaRo parent column.
        /// </summary>
        //User Groups
        public static bool EnableSharePointUserGroups => ReadMirroredBoolean("EnableSharePointUserGroups", false);

        /// <summary>
        /// Gets a setting value indicating whether the support of ValvaRo Subscription email feature is enabled, default is false.
        /// <para/>
        /// This value is stored in the Registry. If enabled, ValvaRo will support ValvaRo subscription notification
        /// emails on Document Managements platforms such as Quatator and SharePoint (on-premise).
        /// </summary>
        public static bool EnableValvaRoSubscription => ReadMirroredBoolean("EnableValvaRoSubscription", false);


        /// <summary>
        /// Indicates if ValvaRo should use Windows OS level environment variables, otherwise only environment variables
        /// found to be defined in the ValvaRo Registry will be used. Default value is <see langword="true"/>.
        /// </summary>
        public static bool AllowEnvironmentVariables => ReadMirroredBoolean("AllowEnvironmentVariables", true);

        /// <summary>
        /// Indicates if ValvaRo should use Windows OS level environment variables, otherwise only the environment variables
        /// under the user-identity (HKCU) that corresponds to the logged-on user will be used. Default value is <see langword="false"/>.
        /// </summary>
        public static bool UseAllSystemEnvironmentVariables => ReadMirroredBoolean("UseAllSystemEnvironmentVariables", false);

        /// <summary>
        /// Gets a setting value indicating to support ValvaRo columns feature, default is false, corresponding to SharePoint 2013, 2016. 
        /// <para/>
        /// This setting allows ValvaRo to auto-create new ValvaRo content columns. It is not recommended to set this to true, if
        /// there is no need for new metadata columns to be injected into the SharePoint content type. If this setting is turned on, then
        /// we should also turn-on the UpdateIfExistsMetadata (and also OverWriteFiledSharePointMessage).
        /// </summary>
        //MM CONTENT COLUMNS
        public static bool CreateSharepointMetadataColumns => ReadMirroredBoolean("CreateSharepointMetadataColumns", false);


        /// <summary>
        /// Gets a setting value indicating whether or not $operation=publish shall be included after updating over metadata fields.
        /// <para/>
        /// This setting is provided to the system incase, publishing must be bypassed, or is not needed in the context.
        /// </summary>
        public static bool UpdateMetadataWithoutVersioning => ReadMirroredBoolean("UpdateMetadataWithoutVersioning", true);

        /// <summary>
        /// Gets a setting value indicating to support delete, remove, and update SharePoint metadata fields, default is on. This will take affect if enableSharePointMetaData is true
        /// for SharePoint site. This also has affect on ViewPoint positions.
        /// </summary>
        public static bool EnableSharePointMetaData => ReadMirroredBoolean("EnableSharePointMetaData", true);


        /// <summary>
        /// Gets a setting value indicating to which metadata set should be injected to. If not defined or false, default (their ValvaRo) content columns will be inject 
        /// into SharePoint system. If true, the legacy SharePoint metadata will be set/update. If enableSharePointMetaData is false, this will not work.
        /// </summary>
        public static bool UseLegacySharepointMetadataColumns => ReadMirroredBoolean("UseLegacySharepointMetadataColumns", true);

        /// <summary>
        /// Gets setting of whether ValvaRo will overwrite SharePoint message (default false) and will always save as a new SharePoint file if the same location previously filed. 
        /// </summary>
        public static bool OverwriteFiledSharePointMessage => ReadMirroredBoolean("OverwriteFiledSharePointMessage", false);

        /// <summary>
        /// Gets setting of whether ValvaRo will overwrite on Networked location (default true) and will always save as a new Network file if the same location previously filed. 
        /// </summary>
        public static bool OverwriteFiledNetworkMessage => ReadMirroredBoolean("OverwriteFiledNetworkMessage", true);



        /*--------------------------- Deep folders/drop folders settings --------------------------*/

        /// <summary>
        /// Indicates if ValvaRo will enable legacy drop folders support. Default to <see langword="false"/>.
        /// This will affect the following:
        /// - Filing Archives and all other stamping patterns;
        /// - Scanning PST and EDB locally and over a Network;
        /// - Discoverability of locations defined by auto discovery;
        /// - Creation of on-demand collections;
        /// </summary>
        public static bool EnableLegacyDropFolders => ReadMirroredBoolean("EnableLegacyDropFolders", false);

        /// <summary>
        /// Indicates if Drop Folders is to be enabled by the add-in. This setting is provided to the add-in to defined support for
        /// drop folders on sources such as actual file systems (local and network), sharepoint and email items from Outlook, PST,
        /// EDB (Offline History or Local Archives), IMAP, and Viewpoint.
        /// <para/>
        /// Drop folders will offer the virtual sub-folder to identify the actual folder by prefixing source folder with a special 
        /// character followed by the a folder name.
        /// </summary>
        public static bool DropFoldersEnable => ReadMirroredBoolean("DropFoldersEnable", false);

        /// <summary>
        /// The setting provides the prefix for dropfolders. The default prefix is "* " (with a following space).
        /// If a deep folder already exists without this prefix, then the add-in will scan for that, however when
        /// creating a new folder, the prefix will be applied at initialization.
        /// If empty, then a prefix in inserted to separate sub-folders; this is not recommended.
        /// </summary>
        public static string DropFoldersPrefix
        {
            get
            {
                // The default is "* " with a trailing space. Surrounding quotes in the stored
                // value let an administrator keep such a trailing space.
                var value = ReadMirroredString("DropFoldersPrefix", "* ");

                // Quotes are stripped only when there is content between them. "\"* \"" becomes "*
                // ", while a bare "\"\"" (length 2) is returned unchanged as two quote characters.
                if (value.Length > 2 && value.StartsWith("\"") && value.EndsWith("\""))
                {
                    // The leading quote is removed first, so the second Remove works on the
                    // shortened string's last index.
                    value = value.Remove(0, 1);
                    value = value.Remove(value.Length - 1, 1);
                }

                return value;
            }
        }

        /*------------------- Huddle Config --------------------*/

        /// <summary>
        /// Gets a value detailing how often Huddle will re-authenticate if it receives a 401 error. Defaults to once every 1 minute
        /// </summary>
        public static int HuddleApiRetrySeconds => ReadMirroredInt32("HuddleApiRetrySeconds") ?? 60;


        /// <summary>
        /// Gets the Huddle authentication server
        /// </summary>
        public static string HuddleAuthenticationUrl => ReadMirroredString("HuddleAuthenticationUrl", "https://login.huddle.net");

        /// <summary>
        /// Gets the Huddle API server
        /// </summary>
        public static string HuddleApiEndPoint => ReadMirroredString("HuddleApiEndPoint", "https://api.huddle.net");

        /// <summary>
        /// Gets the name of the Huddle folder that you can file to
        /// </summary>
        public static string HuddleEmailsFolderName => ReadMirroredString("HuddleEmailsFolderName", "Emails");

        /// <summary>
        /// Gets the Huddle oAuth ClientId
        /// </summary>
        public static string HuddleClientId => ReadMirroredString("HuddleClientId", "");

        /// <summary>
        /// Gets the Huddle oAuth ClientSecret
        /// </summary>
        public static string HuddleClientSecret => ReadMirroredString("HuddleClientSecret", "");

        /// <summary>
        /// Gets the Huddle oAuth Redirect Uri
        /// </summary>
        public static string HuddleRedirectUri => ReadMirroredString("HuddleRedirectUri", "urn:ietf:wg:oauth:2.0:oob");

        /// <summary>
        /// Gets a value detailing if the Huddle integration is enabled for this user. Relies on the Huddle feature flag by default.
        /// </summary>
        public static bool EnableHuddleIntegration => ReadMirroredBoolean("EnableHuddleIntegration", true) && Features.IsFeatureAllowed("Huddle");

        /// <summary>
        /// HuddleClientId defaults to an empty string, so Huddle filing stays off until a client id
        /// is configured, whatever AllowHuddleFiling says.
        /// </summary>
        public static bool AllowHuddleFiling => ReadMirroredBoolean("AllowHuddleFiling", false) && EnableHuddleIntegration && !string.IsNullOrEmpty(HuddleClientId);

        public static bool EnableCyredorPDEFavourites => ReadMirroredBoolean("EnableCyredorPDEFavourites", false);

        public static string CyredorPDEFavoritesAPI => ReadMirroredString("CyredorPDEFavoritesAPI", "https://pde-prod-api.example/Favorite/ValvaRoFavorites");

        /// <summary>
        /// Gets Huddle indexing availability and setting, default is false.
        /// </summary>
        public static bool AllowHuddleIndexing => ReadMirroredBoolean("AllowHuddleIndexing", false) && EnableHuddleIntegration && !string.IsNullOrEmpty(HuddleClientId);




        /*------------------- HTTP/HTTPS Config --------------------*/


        /// <summary>
        /// Setting indicates that the storage locations will be json formatted, otherwise will be read as xml format.
        /// Default value is xml - this setting should be value of 0; value of false or 1 is for json format.
        /// </summary>
        public static bool AddJsonFormatLocations => ReadMirroredBoolean("AddJsonFormatLocations", false);

        /// <summary>
        /// Gets whether the add-in supports filing to JSON locations, default is false. When set to false, JSON locations will be disabled for filing.
        /// </summary>
        public static bool AllowJsonLocationsFiling => ReadMirroredBoolean("AllowJsonLocationsFiling", false);

        /// <summary>
        /// Defaults to off; JSON locations are not indexed unless enabled.
        /// </summary>
        public static bool AllowJsonLocationsIndexing => ReadMirroredBoolean("AllowJsonLocationsIndexing", false);

        public static bool EnableCloudFilerForJsonLocations => ReadMirroredBoolean("EnableCloudFilerForJsonLocations", false);


        /// <summary>
        /// Gets whether the add-in supports filing to SharePoint locations, default is true. When set to false, SharePoint locations will be disabled for filing.
        /// Additionally, the setting may control the "connect/dissaccociate" link on ribbon command, providing the mechanism when the users may want to remove existing SharePoint site connections.
        /// When this setting is false, SharePoint files/folders saved in favourites/receny/impression menu and other behaviours will be disabled.
        /// It is recommended to use setting only when SharePoint locations must be completely disabled.
        /// </summary>
        public static bool AllowSharePointFiling => ReadMirroredBoolean("AllowSharePointFiling", true);

        /// <summary>
        /// Gets setting for SharePoint locations indexing, default is true. When set to true, the system will check whether <see cref="AllowLegacySharePointFiling"/> is <c>False</c>.
        /// </summary>
        public static bool AllowSharePointIndexing => ReadMirroredBoolean("AllowSharePointIndexing", true) && !AllowLegacySharePointFiling;

        /// <summary>
        /// Declares if the SharePoint site contains a list with 5000 or more items, including sub-folders.
        /// </summary>
        public static bool IsLargeListSharePointSite => ReadMirroredBoolean("IsLargeListSharePointSite", true);

        /// <summary>
        /// Passthrough/override to $Top parameter being send to SharePoint server.
        /// NOTE: This should not be messed with. Live Graph testing suggests SharePoint has a limit of approx 4000 items.
        /// In the case of Rotterdam - the large scan is 12000+ so this is bounded to 5000.
        /// </summary>
        public static bool EnableSharePointScanTopParameter => ReadMirroredBoolean("EnableSharePointScanTopParameter", true);
        public static int SharePointScannerItemsChunk
        {
            get
            {
                // An unset value means 5000.
                var value = ReadMirroredInt32("SharePointScannerItemsChunk") ?? 5000;

                //Ensures that the limit between 100 and 5000 is respected
                // NOTE: This should not be messed with. Live Graph testing suggests SharePoint has a limit of approx 4000 items.
                // In the case of Rotterdam - the large scan is 12000+ so this is bounded to 5000.
                if (value < 100 || value > 5000)
                    return 5000;

                return value;
            }
        }

        public static bool UseServerSharepointCache => ReadMirroredBoolean("UseServerSharepointCache", true);
        public static bool UseSharePointScanCache => ReadMirroredBoolean("UseSharePointScanCache", true);
        public static int SharePointScanCacheMinimum
        {
            get
            {
                // An unset value means 50000.
                var value = ReadMirroredInt32("SharePointScanCacheMinimum") ?? 50000;
                // Any value at or below 5000, including zero or a negative value, is raised to
                // 5000. For example, 1000 gives 5000, and 60000 stays 60000.
                if (value <= 5000)
                    return 5000;
                return value;
            }
        }

        /// <summary>
        /// Gets a setting value to enable the Credential Manager foe accessing Graph REST endpoint.
        /// This will be enabled for now.
        /// </summary>
        public static bool EnableCredentialManager => ReadMirroredBoolean("CredentialManagerEnabled", true);

        /// <summary>
        /// Gets whether the add-in supports ViewPoint locations indexing, default is true. When set to false, ViewPoint locations will be disabled for indexing.
        /// </summary>
        public static bool AllowViewPointIndexing => ReadMirroredBoolean("AllowViewPointIndexing", true);

        /// <summary>
        /// Gets whether the add-in supports ViewPoint locations filing, default is true. When set to false, ViewPoint locations will be disabled for filing.
        /// </summary>
        public static bool AllowViewPointFiling => ReadMirroredBoolean("AllowViewPointFiling", true);

        /// <summary>
        /// Indicates if the administrator has allowed the ViewPoint position description attribute to be set.
        ///    Defaults to false (i.e. the description is not used).
        /// </summary>
        public static bool EnableViewPointDescription => ReadMirroredBoolean("EnableViewPointDescription", false);

        /// <summary>
        /// This property indicates if the user (or their corporate policy) allows for Bentley IMS authentication to be attempted; i.e.
        /// the option to use Bentley IMS would appear.
        /// </summary>
        public static bool AllowBentleyIMSAuthentication => ReadMirroredBoolean("AllowBentleyIMSAuthentication", true);

        /// <summary>
        /// Returns <see langword="true"/> if auto-discovery should look for ProjectWise projects, separately to
        /// specific ProjectWise datasource e.g. @"pwps_oncall-sa:pwAdmin"
        /// </summary>
        public static bool DiscoverProjectWiseLocations => ReadMirroredBoolean("DiscoverProjectWiseLocations", false);

        /// <summary>
        /// Returns <see langword="true"/> if auto-discovery should look for locations in all data sources. Default is false.
        /// </summary>
        public static bool DiscoverAllDataSourceLocations => ReadMirroredBoolean("DiscoverAllDataSourceLocations", false);

        /// <summary>
        /// Boolean. When true, auto-discovery will add locations for write-only folders.
        /// This is because the add-in does not present write-only folders in a hierarchial fashion; the user cannot
        /// navigate to and select a closed (parent) folder. As a solution, autodiscovery will attempt to non-delete
        /// all write-only folders.
        /// </summary>
        /// <value><c>true</c> if [discover project wise write only folders]; otherwise, <c>false</c>.</value>
        public static bool DiscoverProjectWiseWriteOnlyFolders => ReadMirroredBoolean("DiscoverProjectWiseWriteOnlyFolders", true);


        /// <summary>
        /// Returns a value that represents the maximum descendent recursive call to the
        /// ProjectWise API to fetch information build the entire folder hierarchy. Defaults to 3.
        /// </summary>
        public static int ProjectWiseDescriptionLevel => ReadMirroredInt32("ProjectWiseDescriptionLevel") ?? 3;

        /// <summary>
        /// Returns a matching ProjectWise datasource string according to the registry setting "ProjectWideDataSource"
        /// </summary>
        /// <remarks>Example "pwps_oncall-sa:pwAdmin"</remarks>
        public static string ProjectWiseDataSource => ReadMirroredString("ProjectWiseDataSource", "");

        /// <summary>
        /// Returns a defined ProjectWise folder to be added/created as per config.
        /// </summary>
        /// <remarks>Example "ValvaRo Emails"</remarks>
        public static string ProjectWiseEmailsFolderName => ReadMirroredString("ProjectWiseEmailsFolderName", "");

        /// <summary>
        /// Return <see langword="true"/> if scanner wants to fetch all project, if there is write-only project.
        /// </summary>
        public static bool EnableScanAllProjectwiseFiles => ReadMirroredBoolean("EnableScanAllProjectwiseFiles", true);


        /// <summary>
        /// Setting providing ProjectWise pause pattern. This is a short pause to allow the provider token to be generated.
        /// </summary>
        public static int ProjectwiseBuildPauseTime
        {
            get
            {
                return ReadMirroredInt32("ProjectwiseBuildPauseTime") ?? 2000;
            }
        }

        public static bool AllowProjectWiseIndexing => ReadMirroredBoolean("AllowProjectWiseIndexing", true);

        public static bool AllowProjectWiseFiling => ReadMirroredBoolean("AllowProjectWiseFiling", true);

        /*------------------- Synergy config --------------------*/

        /// <summary>
        /// Gets whether the add-in supports Synergy filing, default is false. When set to false, Synergy will be ignored when searching, and filing.
        /// </summary>
        public static bool AllowSynergyIndexing => ReadMirroredBoolean("AllowSynergyIndexing", false); //Default is set back to false 10/04/18

        /// <summary>
        /// Defaults to off.
        /// </summary>
        public static bool AllowSynergyFiling => ReadMirroredBoolean("AllowSynergyFiling", false); //Default is set back to false 10/04/18

        /*------------------- Quatator config --------------------*/

        /// <summary>
        /// Gets whether the add-in supports Quatator locations filing, default is false. When set to false, Quatator locations will be disabled for filing.
        /// </summary>
        public static bool AllowQuatatorFiling => ReadMirroredBoolean("AllowQuatatorFiling", false) && EnableQuatatorIntegration;

        /// <summary>
        /// Gets whether the add-in supports Quatator locations indexing, default is false. When set to false, Quatator locations will be disabled for indexing.
        /// </summary>
        public static bool AllowQuatatorIndexing => ReadMirroredBoolean("AllowQuatatorIndexing", false) && EnableQuatatorIntegration;

        /*------------------- Procore config --------------------*/

        /// <summary>
        /// Gets whether the add-in supports Procore locations indexing, default is false. When set to false, Procore locations will be disabled for indexing.
        /// </summary>
        public static bool AllowProcoreIndexing => EnableProcoreIntegration && ReadMirroredBoolean("AllowProcoreIndexing", false);

        /// <summary>
        /// Gets whether the add-in supports Procore locations filing, default is false. When set to false, Procore locations will be disabled for filing.
        /// </summary>
        public static bool AllowProcoreFiling => EnableProcoreIntegration && ReadMirroredBoolean("AllowProcoreFiling", false);

        /*------------------- Common HTTP/HTTPS config --------------------*/

        /// <summary>
        /// Gets a timeout setting for Microsoft Graph REST API.  Only applicable to GraphSDK.
        /// </summary>
        public static int? GraphAPITimeOutSeconds => ReadMirroredInt32("GraphAPITimeOutSeconds");

        /// <summary>
        /// Gets the Microsoft Graph address the Graph clients send their requests to.
        /// </summary>
        public static string GraphBaseUrl => ReadMirroredString("GraphBaseUrl", "https://graph.microsoft.com/v1.0");

        /// <summary>
        /// Gets the Exchange Web Services address the EWS clients send their requests to.
        /// </summary>
        public static string ExchangeWebServicesUrl => ReadMirroredString("ExchangeWebServicesUrl", "https://outlook.office365.com/EWS/Exchange.asmx");

        /// <summary>
        /// Service that validates the user for the cloud locations sync and gives its API base
        /// </summary>
        public static string CloudLocationsValidationUrl => ReadMirroredString("CloudLocationsValidationUrl", "https://cloudapi.example/validateuser");

        /// <summary>
        /// Service that validates the user for the batch cloud filer and gives its API base
        /// </summary>
        public static string BatchCloudFilerValidationUrl => ReadMirroredString("BatchCloudFilerValidationUrl", "https://application.example/validateuser");

        /// <summary>
        /// Gets a timeout setting for Procore and Procore v3 REST API.  Only applicable for HttpClient used in Procore.
        /// </summary>
        public static int? ProcoreAPITimeOutSeconds => ReadMirroredInt32("ProcoreAPITimeOutSeconds");

        /// <summary>
        /// Gets a value detailing if the Move To... search right-click menu is added (applicable to 2013 and 2016 only)
        /// </summary>
        public static bool DisableSearchMoveToRightClickMenu => ReadMirroredBoolean("DisableSearchMoveToOption", false);

        /// <summary>
        /// Gets a value detailing if the Delete search right-click menu is enabled
        /// </summary>
        public static bool DisableSearchDeleteRightClickMenu => ReadMirroredBoolean("DisableSearchDeleteOption", false);

        /// <summary>
        /// Gets a value detailing if "eml" files are made searchable (includes the file contents)
        /// </summary>
        public static bool AllowEmlIndexing => ReadMirroredBoolean("AllowEmlIndexing", true);

        /// <summary>
        /// Gets whether the add-in supports verbose authentication, default is false.
        /// </summary>
        public static bool EnableVerboseAuthentication => ReadMirroredBoolean("EnableVerboseAuthentication", false);

        /// <summary>
        /// Gets whether the add-in supports PnP authentication via the new Microsoft SharePoint Prerelease: PnP Online Sites Core NuGet package. Default is true. 
        /// </summary>
        public static bool EnableSharePointPnPAuthentication => ReadMirroredBoolean("EnableSharePointPnPAuthentication", true);

        /// <summary>
        /// Gets whether the add-in supports Graph authentication, default is false.
        /// </summary>
        public static bool EnableSharePointGraphAuthentication => ReadMirroredBoolean("EnableSharePointGraphAuthentication", false);

        /// <summary>
        /// Gets whether the add-in supports adding custom SharePoint locations, default is true. 
        /// </summary>
        public static bool EnableAddSharePointLocations => ReadMirroredBoolean("EnableAddSharePointLocations", true);

        /// <summary>
        /// Gets whether the add-in supports adding custom OneDrive locations, default is true. 
        /// </summary>
        public static bool EnableAddOneDriveLocations => ReadMirroredBoolean("EnableAddOneDriveLocations", true);

        /// <summary>
        /// Gets whether the add-in supports adding custom ViewPoint locations, default is false. 
        /// </summary>
        public static bool EnableAddViewPointLocations => ReadMirroredBoolean("EnableAddViewPointLocations", false) && Features.IsFeatureAllowed("ViewPointForProjects");

        /// <summary>
        /// Gets whether the add-in supports adding custom ProjectWise locations, default is true. 
        /// </summary>
        public static bool EnableAddProjectwiseLocations => ReadMirroredBoolean("EnableAddProjectwiseLocations", true) && Features.IsFeatureAllowed("ProjectWise");

        /// <summary>
        /// Gets whether the ProjectWise integration enables the credential prompt. This is helpful when having multiple ProjectWise users on a single machine.
        /// Default - disabled the credential prompt.
        /// Unforutnetly, there is a performance penalty for asking the user for a username and password each time ProjectWise location is selected as this will be to open
        /// a new ProjectWise session to do authentication with.
        /// </summary>
        public static bool EnableProjectWiseCredentialsPrompt => ReadMirroredBoolean("EnableProjectWiseCredentialsPrompt", false);



        /// <summary>
        /// Time interval when the add-in will scan SharePoint locations for changes. This is expected to be formatted as hh:mm:ss, with hours as 00-24, minutes as 00-60, and seconds as 00-60: eg. "00:15:00".
        /// </summary>
        public static string SharePointIndexingInterval => ReadMirroredString("SharePointIndexingInterval", "00:15:00");

        /*------------------- Document lists config --------------------*/

        public static bool LockFileAttachmentsOnly => CheckMirroredLocked("FileAttachmentsOnly");

        /// <summary>
        /// Each Lock* property reads the lock state of the matching registry value, not its value.
        /// For example, FileAttSeparate here corresponds to the attachment filing options.
        /// </summary>
        public static bool LockFileAttachmentSeparately => CheckMirroredLocked("FileAttSeparate");

        public static bool LockRemoveMsgAttachment => CheckMirroredLocked("RemoveMsgAtt");

        /// <summary>
        /// Gets flag detailing if the message needs to be marked as reviewed after filing.
        /// Defaults to false (not reviewed).
        /// </summary>
        public static bool MarkReviewed => ReadMirroredBoolean("MarkMsgReviewed", false);

        /// <summary>
        /// Uses the same registry name, MarkMsgReviewed, as MarkReviewed, so the value and its lock
        /// stay paired.
        /// </summary>
        public static bool LockMarkReviewed => CheckMirroredLocked("MarkMsgReviewed");

        /// <summary>
        /// Gets flag indicating if the original message should also be filed (message has two locations).
        /// </summary>
        public static bool RemoveMsgAttachment => ReadMirroredBoolean("RemoveMsgAtt", false);

        /// <summary>
        /// Gets flag indicating if the original message should also be filed (one location).
        /// </summary>
        public static bool FileMessageWithAttachments => ReadMirroredBoolean("FileMessageWithAttachments", true);
        public static bool FileMessageAndCopyAttachments => ReadMirroredBoolean("FileMessageAndCopyAttachments", true);

        /// <summary>
        /// Gets flag indicating if the attachments only should be filed. This removes original MAPI email message
        /// only stamps the attachments.
        /// </summary>
        public static bool FileAttachmentsOnly => ReadMirroredBoolean("FileAttachmentsOnly", true);
        public static bool FileMessageAndMoveAttachments => ReadMirroredBoolean("FileMessageAndMoveAttachments", false);

        public static bool FileMessageWithOutAttachments => ReadMirroredBoolean("FileMessageWithOutAttachments", false);

        #region Attachment Filing Strategies

        public static string DefaultAttachmentFilingOption => ReadMirroredString("DefaultAttachmentFilingOption", "File message with attachments");

        /// <summary>
        /// Locks the same registry name that DefaultAttachmentFilingOption reads.
        /// </summary>
        public static bool LockDefaultAttachmentFilingOption => CheckMirroredLocked("DefaultAttachmentFilingOption");
        #endregion

        /// <summary>
        /// Gets flag indicating if the filing sends link to the MsgViewer.
        /// </summary>
        public static bool SendLink => ReadMirroredBoolean("NotifyParticipants", false);

        public static bool AllowLocationStatusScanner => ReadMirroredBoolean("AllowLocationStatusScanner", false);

        /// <summary>
        /// A value that returns true if an instance check for the autodiscovery process is desired
        /// </summary>
        public static bool AutodiscoveryInstanceCheck => ReadMirroredBoolean("AutodiscoveryInstanceCheck", true);

        /// <summary>
        /// Gets a value detailing if SharePoint locations are auto-discovered.
        /// </summary>
        public static bool DiscoverSharePointLocations => ReadMirroredBoolean("DiscoverSharePointLocations", false) && Features.IsFeatureAllowed("SharePoint");

        public static bool EnableSharePointAutoDiscoveryV2 => ReadMirroredBoolean("EnableSharePointAutoDiscoveryV2", false);

        public static bool UseSharePointAutoDiscoveryV2Ids => ReadMirroredBoolean("UseSharePointAutoDiscoveryV2Ids", false);

        /// <summary>
        /// Gets a value detailing if discovered SharePoint locations should be retained even if they are pruned.
        /// </summary>
        public static bool RetainDiscoveredSharePointLocations
            => ReadMirroredBoolean("RetainDiscoveredSharePointLocations", false) &&
               Features.IsFeatureAllowed("SharePoint");


        public static bool DiscoverOnlyFollowedSites => ReadMirroredBoolean("DiscoverOnlyFollowedSites", false);

        public static int? AutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("AutoDiscoveryCollectionsUpdateRule");

        public static int? OneDriveAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("OneDriveAutoDiscoveryCollectionsUpdateRule");

        public static int? SharePointAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("SharePointAutoDiscoveryCollectionsUpdateRule");

        public static int? FileSystemAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("FileSystemAutoDiscoveryCollectionsUpdateRule");

        public static int? TeamsAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("TeamsAutoDiscoveryCollectionsUpdateRule");

        public static int? QuatatorAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("QuatatorAutoDiscoveryCollectionsUpdateRule");

        public static int? ProcoreAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("ProcoreAutoDiscoveryCollectionsUpdateRule");

        public static int? SynergyAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("SynergyAutoDiscoveryCollectionsUpdateRule");

        public static int? ViewPointAutoDiscoveryCollectionsUpdateRule => ReadMirroredInt32("ViewPointAutoDiscoveryCollectionsUpdateRule");

        public static int? AutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("AutoDiscoveryLocationsUpdateRule");

        public static int? OneDriveAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("OneDriveAutoDiscoveryLocationsUpdateRule");

        public static int? SharePointAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("SharePointAutoDiscoveryLocationsUpdateRule");

        public static int? FileSystemAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("FileSystemAutoDiscoveryLocationsUpdateRule");

        public static int? TeamsAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("TeamsAutoDiscoveryLocationsUpdateRule");

        public static int? QuatatorAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("QuatatorAutoDiscoveryLocationsUpdateRule");

        public static int? ProcoreAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("ProcoreAutoDiscoveryLocationsUpdateRule");

        public static int? SynergyAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("SynergyAutoDiscoveryLocationsUpdateRule");

        public static int? ViewPointAutoDiscoveryLocationsUpdateRule => ReadMirroredInt32("ViewPointAutoDiscoveryLocationsUpdateRule");

        /// <summary>
        /// Gets a value detailing if OneDrive locations are auto-discovered.
        /// </summary>
        public static bool DiscoverOneDriveLocations => ReadMirroredBoolean("DiscoverOneDriveLocations", false);

        /// <summary>
        /// Gets the name of the pre-defined Personal OneDrive folder that will be auto-generater as a sub-folder of the users drive.
        /// </summary>
        public static string OneDriveEmailsFolderName => ReadMirroredString("OneDriveEmailsFolderName", "Emails");

        /// <summary>
        /// Gets the name of the pre-defined Personal OneDrive folder that will be as a sub-folder of the Emails folder root folder found by auto-discovery.
        /// This is an EXIT, change and use with caution.
        /// </summary>
        public static string OneDrivePersonalSubfolderName => ReadMirroredString("OneDrivePersonalSubfolderName", "Personal");

        /// <summary>
        /// Gets a value detailing if the pre-defined OneDrive folders should be created and shown to a new user
        /// </summary>
        public static bool CreateOneDriveEmailsFolderAndPersonalSubfolder => ReadMirroredBoolean("CreateOneDriveEmailsFolderAndPersonalSubfolder", false);

        /// <summary>
        /// Gets a value detailing if Quatator locations are auto-discovered.
        /// </summary>
        public static bool DiscoverQuatatorLocations => ReadMirroredBoolean("DiscoverQuatatorLocations", false) && EnableQuatatorIntegration;

        /// <summary>
        /// Gets a value detailing if Synergy locations are auto-discovered.
        /// </summary>
        public static bool DiscoverSynergyLocations => ReadMirroredBoolean("DiscoverSynergyLocations", false) && Features.IsFeatureAllowed("Synergy");

        /// <summary>
        /// Gets a value detailing if Teams locations are auto-discovered.
        /// </summary>
        public static bool DiscoverTeamsLocations => ReadMirroredBoolean("DiscoverTeamsLocations", false) && Features.IsFeatureAllowed("MicrosoftTeams");

        /// <summary>
        /// Gets a value detailing if ViewPoint locations are auto-discovered.
        /// </summary>
        public static bool DiscoverViewPointLocations => ReadMirroredBoolean("DiscoverViewPointLocations", false) && Features.IsFeatureAllowed("ViewPointForProjects");

        /// <summary>
        /// Gets a value detailing if FileSystem locations are auto-discovered.
        /// </summary>
        public static bool DiscoverFileSystemLocations => ReadMirroredBoolean("DiscoverFileSystemLocations", false) && Features.IsFeatureAllowed("FileSystem");

        /// <summary>
        /// Gets a value detailing if Huddle locations are auto-discovered.
        /// </summary>
        public static bool DiscoverHuddleLocations => ReadMirroredBoolean("DiscoverHuddleLocations", false) && EnableHuddleIntegration && !String.IsNullOrEmpty(HuddleClientId);

        /// <summary>
        /// Gets a value detailing if discovered FileSystem locations should be retained even if they are pruned.
        /// </summary>
        public static bool RetainDiscoveredFileSystemLocations
            => ReadMirroredBoolean("RetainDiscoveredFileSystemLocations", false) &&
               Features.IsFeatureAllowed("FileSystem");


        /// <summary>
        /// Gets a value detailing if Discovery will be aborted if *any* discovery path is not accessible. This is useful if the user has a policy to have all discovery paths and collections accessible
        /// regardless of if content has been filed to the discovery paths or not. When this value is true, the update of auto-discovery/collections will be aborted and not performed [in part].
        /// Default value is false.
        /// </summary>
        public static bool DiscoverOnlyWhenAllAccessible => ReadMirroredBoolean("DiscoverOnlyWhenAllAccessible", false);

        /// <summary>
        /// If true, only collection additions and updates are happening. No removals are happening.
        /// </summary>
        public static bool OnlyAddAndUpdateAutoDiscoveryCollections => ReadMirroredBoolean("OnlyAddAndUpdateAutoDiscoveryCollections", false);

        /// <summary>
        /// Gets the name of the pre-defined Teams folders that will be auto-generated as a sub-folder of the root folders found by auto-discovery.
        /// </summary>
        public static string TeamsEmailsFolderName => ReadMirroredString("TeamsEmailsFolderName", "Email Messages");

        /// <summary>
        /// Gets a value detailing if the pre-defined Teams Email folder should be created and shown to a new user
        /// </summary>
        public static bool CreateTeamsEmailsFolder => ReadMirroredBoolean("CreateTeamsEmailsFolder", false);

        /// <summary>
        /// Gets a value detailing if the default Teams Channel folder should be created and shown to a new user.
        /// Before enabling this value, note that the Channel and Teams Email folders are now different - and that it was the channel folders that initially supported discovery.
        /// Now, we support the email folders for discovery.
        /// </summary>
        public static bool CreateTeamsChannelFolder => ReadMirroredBoolean("CreateTeamsChannelFolder", false);

        /// <summary>
        /// Gets setting that allows migration of user mailbox address to another. For example, if user changes email address, setting should be kept enabled otherwise ValvaRo prevent to file emails.
        /// </summary>
        public static bool EnableExchangeMigration => ReadMirroredBoolean("EnableExchangeMigration", true);

        /// <summary>
        /// Gets setting that allows migration of shared mailbox to another. For example, if shared mailbox address changes or migrated, setting should be kept enabled otherwise ValvaRo prevent to file emails.
        /// </summary>
        public static bool EnableSharedMailboxMigration => ReadMirroredBoolean("EnableSharedMailboxMigration", true);

        /// <summary>
        /// Gets a value detailing if the properties for a forbidden SharePoint site should be reset so occasional Scanner and the Collections auto-discovery will retry it.
        /// </summary>
        public static bool AllowSharePointForbiddenReset => ReadMirroredBoolean("AllowSharePointForbiddenReset", true);

        /// <summary>
        /// Gets a value detailing if the SharePoint site should be pinged before attempting a search.
        /// </summary>
        public static bool PingForbiddenSharePointSite => ReadMirroredBoolean("PingForbiddenSharePointSite", false);

        /// <summary>
        /// Disable the add new collections to support an empty Collections down on older installations.
        /// </summary>
        public static bool DisableNewCollection => ReadMirroredBoolean("DisableNewCollection", false);

        /// <summary>
        /// Enable the export/import by copy collections down method.
        /// </summary>
        public static bool CopyCollectionFile => ReadMirroredBoolean("CopyCollectionFile", false);

        /// <summary>
        /// ReadOnly retry loop limit while saving a collection (default 20)
        /// </summary>
        public static int CollectionOverwriteRetryAttempts => ReadMirroredInt32("CollectionOverwriteRetryAttempts") ?? 20;

        /// <summary>
        /// Disables the select multiple option for advanced filing
        /// </summary>
        public static bool DisableSelectMultipleLocations => ReadMirroredBoolean("DisableSelectMultipleLocations", false);

        /// <summary>
        /// Gets the Network setting "DefaultPathType", the value should be "Drive". Meaning, in normal cases the path is canonical: "server\volume..\path". If the setting value is "Drive"
        /// then the path is in "drive:\path\folder" format.
        /// </summary>
        public static string DefaultPathType => ReadMirroredString("DefaultPathType");

        /// <summary>
        /// Returns <c>true</c> if the DefaultPathType setting is "Drive"
        /// </summary>
        public static bool DefaultDrivePath => !string.IsNullOrWhiteSpace(DefaultPathType) && DefaultPathType.Equals("Drive", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// If true, the Quick File menu option for Advanced Filing will add a top level menu of the most recent collection.
        /// </summary>
        public static bool ShowCollectionInQuickFileMenu => ReadMirroredBoolean("ShowCollectionInQuickFileMenu", false);

        /// <summary>
        /// Uses the same registry name, NotifyParticipants, as SendLink.
        /// </summary>
        public static bool LockSendLink => CheckMirroredLocked("NotifyParticipants");

        /// <summary>
        /// If true, then by default, the filing of a reply (or forward) mail will also file the latest conversation being replied to
        /// </summary>
        public static bool FileMessageBeingRepliedTo => ReadMirroredBoolean("FileMessageBeingRepliedTo", false);

        public static bool LockFileMessageBeingRepliedTo => CheckMirroredLocked("FileMessageBeingRepliedTo");

        /// <summary>
        /// This is a fixed value, not read from the registry.
        /// </summary>
        public static int CredentialsRequestLimitPerServerPath => 3;

        /// <summary>
        /// Gets a value detailing if the enable filter locations by column omnibar setting.
        /// </summary>
        public static bool EnableFilterLocationsByColumn => ReadMirroredBoolean("enablefilterlocationsbycolumn", true);

        /// <summary>
        /// Setting controls whether filing and discovery uses the system localised folder names, 
        /// or the English ones (legacy). This defaults to false to use system localised names.
        /// </summary>
        public static bool UseLegacyOutlookFolderNames => ReadMirroredBoolean("UseLegacyOutlookFolderNames", false);

        /// <summary>
        /// Setting controls whether the collection file gets saved by the add-in the old way,
        /// i.e. using a native Export. This is a quick fix for the problem of users' hard drives
        /// corrupting the file by Exporting - the write takes quite a while
        /// </summary>
        public static bool UseLegacyCollectionSaving => ReadMirroredBoolean("UseLegacyCollectionSaving", false);



        /// <summary>
        /// Gets a value indicating were the add-in should scan for the user interface and back-end dynamic change subject flags.
        /// </summary>
        public static bool UserInterfaceSubjectChangesAllowed => ReadMirroredBoolean("UserInterfaceSubjectChangesAllowed", false);

        /// <summary>
        /// Gets a value indicating if the add-in allows any changes to the FILED subject line
        /// </summary>
        public static bool SubjectChangesAllowed => ReadMirroredBoolean("SubjectChangesAllowed", true);

        /// <summary>
        /// When true, pending filing stamps in the subject and footers are disabled
        /// </summary>
        public static bool DisablePendingStamps => ReadMirroredBoolean("DisablePendingStamps", false);

        /// <summary>
        /// Setting controls the root destination for dynamic menu items. In the Admin UI, this setting corresponds to the controls: TenantQuickFile
        /// and TenantResolverRoot under NetworkTab.
        /// </summary>
        public static int? DynamicMenuGroupSizeLimit => ReadMirroredInt32("DynamicMenuGroupSizeLimit");

        public static int? DynamicMenuStringLengthLimit => ReadMirroredInt32("DynamicMenuStringLengthLimit");

        public static bool UseLegacySentItemAlgorithm => ReadMirroredBoolean("UseLegacySentItemAlgorithm", true);

        /// <summary>
        /// This setting gates the integration to the ValvaRo Services application.
        /// </summary>
        public static bool EnableCloudLocationsSync => ReadMirroredBoolean("EnableCloudLocationsSync", false) && Features.IsFeatureAllowed("MobileIntegration");

        /// <summary>
        /// This setting gates the exchange-style searching of content in SharePoint on filing locations.
        /// </summary>
        public static bool AllowMobileAdvancedSearch => ReadMirroredBoolean("AllowMobileAdvancedSearch", false);

        /// <summary>
        /// This setting defines the default number of allowed locations that will be pushed to Services. -1 = no limit.
        /// </summary>
        public static int CloudLocationsPushMaximumLimit => ReadMirroredInt32("CloudLocationsPushMaximumLimit") ?? -1;

        /// <summary>
        /// This setting defines the usage threshold number of allowed locations that will prompt the add-in to push to Services. Defaults to 3.
        /// </summary>
        public static int CloudLocationsUsagePushThreshold
        {
            get
            {
                int value;
                var threshold = ReadMirroredInt32("CloudLocationsUsagePushThreshold");
                // Zero is accepted, while negative values fall back to the default. For example,
                // -1 gives 3, 0 gives 0, and 7 gives 7.
                if (threshold != null && (value = threshold.GetValueOrDefault()) >= 0)
                {
                    return value;
                }

                // Used when the value is unset, negative or unreadable.
                return 3;
            }
        }

        /// <summary>
        /// Gets the pattern used to generate the Reviewed stamp. Includes '%ReviewerName%' and Datetime patterns.
        /// </summary>
        public static string ReviewStampPattern => ReadMirroredString("ReviewStampPattern", "[Reviewed by %ReviewerName% %Reviewed_Y%-%Reviewed_m%-%Reviewed_d%]");

        //HTTPS/Graph Filing
        public static string GraphCredentialManagerClientId => ReadMirroredString("GraphCredentialManagerClientId", string.Empty);

        public static string TeamsCredentialManagerClientId => ReadMirroredString("TeamsCredentialManagerClientId", string.Empty);

        public static string ExchangeCredentialManagerClientId => ReadMirroredString("ExchangeCredentialManagerClientId", string.Empty);

        public static string MIPAppId => ReadMirroredString("MIPAppId", string.Empty);

        public static string MIPAppName => ReadMirroredString("MIPAppName", string.Empty);



        /// <summary>
        /// Gets a value detailing if Outlook locations are auto-discovered.
        /// </summary>
        public static bool EnableAddOutlookLocations => ReadMirroredBoolean("EnableAddOutlookLocations", false);


        /// <summary>
        /// Gets a value detailing if the transform filing stamp should be rechecked if it has been changed at filing (such as if duplicate files are present)
        /// </summary>
        public static bool EnableRecheckFilingStamp => ReadMirroredBoolean("EnableRecheckFilingStamp", false);

        /// <summary>
        /// Generally when using Move To... we do not change the filing stamp unless the change duplicate file option is enabled; however, on some
        /// systems they might want it anyway.
        /// </summary>
        public static bool ChangeSubjectForMovedItems => ReadMirroredBoolean("ChangeSubjectForMovedItems", false);

        /// <summary>
        /// Setting determines file path for index to import
        /// </summary>
        public static string IndexImportLocation => ReadMirroredString("IndexImportLocation", string.Empty);

        /// <summary>
        /// Setting determines if disable hardware rendering by default. This mainly to disable RTF Viewer hardware rendering (setting).
        /// <para/>If set to 1 = hardware rendering will be disabled, 0 = hardware rendering will not be disabled.
        /// <para/>The reason for this setting is the management of the huge volume of emails filed to ValvaRo will have issue with hardware rendering, generally with UI glitched or rendered as snail view.
        /// <para/>This should be applicable to ValvaRo locally or their quatator or sharepoint access.
        /// </summary>
        public static bool DisableHardwareRendering => ReadMirroredBoolean("DisableHardwareRendering", true);


        public static bool EnableMIPSDK => ReadMirroredBoolean("EnableMIPSDK", false);



        /// <summary>
        /// Will return the registry keys value for Disable ValvaRo Resiliency
        /// </summary>
        public static bool DisableResiliency => ReadMirroredBoolean("DisableResiliency", false);

        /// <summary>
        /// This property determines whether the "Filed" category is to be added to message or removed. By Default this value will be true, i.e. the category
        /// will be added to the message on "filing". 
        /// </summary>
        public static bool AddFiledCategory => ReadMirroredBoolean("AddFiledCategory", true);

        /// <summary>
        /// Uses the same registry name, AddFiledCategory, as AddFiledCategory.
        /// </summary>
        public static bool LockAddFiledCategory => CheckMirroredLocked("AddFiledCategory");


        /// <summary>
        /// Determines if script errors are disabled when navigating in-app to external URLs. Default value is <see langword="false"/>
        /// </summary>
        public static bool DisableScriptErrors => ReadMirroredBoolean("DisableScriptErrors", false);

        public static bool AllowAdminPreferencesWindow => ReadMirroredBoolean("AllowAdminPreferencesWindow", false);

        /// <summary>
        /// Determines whether or not the Graph Scanner for SharePoint is in use
        /// Note - need to filter to onlink SharePoint
        /// </summary>
        public static bool GraphSharepointScanningEnabled => ReadMirroredBoolean("GraphSharepointScanningEnabled", false);

        /// <summary>
        /// Sets how many sub-folders are queried at a time rather than a chunk of files across all sub-folders in one pass
        /// </summary>
        public static int GraphSharepointScanningSubFoldersChunkSize => ReadMirroredInt32("GraphSharepointScanningSubFoldersChunkSize") ?? 1;

        /// <summary>
        /// Intended to scan the deepest folders first
        /// </summary>
        public static bool GraphSharepointScanningSubFoldersDeepestFirst => ReadMirroredBoolean("GraphSharepointScanningSubFoldersDeepestFirst", false);

        /// <summary>
        /// Intended to sort the folders by count before querying subfolders
        /// </summary>
        public static bool GraphSharepointScanningSubFoldersFromList => ReadMirroredBoolean("GraphSharepointScanningSubFoldersFromList", false);

        /// <summary>
        /// How many results are obtained in each pass to prevent overloading service
        /// </summary>
        public static int GraphSharepointScanningPageSize => ReadMirroredInt32("GraphSharepointScanningPageSize") ?? 100;

        /// <summary>
        /// A returned response will be checked against the item count c.f. the cached 
        /// result for the same folder to detect if the set has changed
        /// </summary>
        public static bool GraphSharepointScanningTryUseCache => ReadMirroredBoolean("GraphSharepointScanningTryUseCache", false);

        /// <summary>
        /// Only caches a folder if it belongs to a set above this value
        /// </summary>
        public static int GraphSharepointScanningTryUseCacheItemThreshold => ReadMirroredInt32("GraphSharepointScanningTryUseCacheItemThreshold") ?? 100;

        /// <summary>
        /// Specific to commercial scanner - when true requires hostname to match between request and response.
        /// May not be applicable to all locations
        /// </summary>
        public static bool PerformHostnameCheckForGraph => ReadMirroredBoolean("PerformHostnameCheckForGraph", true);
        /// <summary>
        /// used in the GUI to enable an adhoc change in what is displayed to the user
        /// </summary>
        public static bool AllowCentralMetadataStoreIndexing => ReadMirroredBoolean("AllowCentralMetadataStoreIndexing", false);
        /// <summary>
        /// override for the location of a central metadata store
        /// Note - must use a secretUri format regardless of the setting above
        /// This setting will override what may appear in a .launcherSettings file
        /// to point at an HTTPS service
        /// </summary>
        public static string CentralMetadataStoreTenantSite => ReadMirroredString("CentralMetadataStoreTenantSite", string.Empty);

        /// <summary>
        /// Service that validates the user and gives the central metadata store and central index addresses
        /// </summary>
        public static string CentralMetadataStoreValidationUrl => ReadMirroredString("CentralMetadataStoreValidationUrl", "https://validation.example/validateuser");

        /// <summary>
        /// Manages the SharePoint Scanning Algorithm.
        /// This is a setting ONLY for acceptance testing before the legacy scanner is redundant. 
        /// </summary>
        public static bool UseLegacySharepointScanner => ReadMirroredBoolean("UseLegacySharepointScanner", true);

        /// <summary>
        /// Instrument for developers to test changes in dates/times. This setting determines whether SharePoint timestamps are assumed to be local or UTC
        /// </summary>
        public static bool SharepointLastModifiedTimeAssumeUniversal => ReadMirroredBoolean("SharepointLastModifiedTimeAssumeUniversal", false);

        /// <summary>
        /// Instrument for developers to test changes in dates/times. This setting determines whether ProjectWise timestamps are assumed to be local or UTC
        /// </summary>
        public static bool ProjectwiseLastModifiedTimeAssumeLocal => ReadMirroredBoolean("ProjectwiseLastModifiedTimeAssumeLocal", false);

        /// <summary>
        /// Setting determines whether some extended meta-data from SharePoint 'items' is populated for indexing
        /// </summary>
        public static bool SharepointMetadataPopulatorEnabled => ReadMirroredBoolean("SharepointMetadataPopulatorEnabled", false);

        /// <summary>
        /// Setting overrides central tenant site. Not required if already set elsewhere
        /// </summary>
        public static string SharepointMetadataPopulatorTenantSite => ReadMirroredString("SharepointMetadataPopulatorTenantSite", string.Empty);

        /// <summary>
        /// Service that validates the user for the SharePoint metadata populator and gives its API base
        /// </summary>
        public static string SharepointMetadataPopulatorValidationUrl => ReadMirroredString("SharepointMetadataPopulatorValidationUrl", "https://application.service.example/validateuser");

        /// <summary>
        /// Checks if a central index should be used when querying content
        /// </summary>
        public static bool CentralIndexUploadEnabled => ReadMirroredBoolean("CentralIndexUploadEnabled", false);

        /// <summary>
        /// Hosting site for the central index
        /// </summary>
        public static string CentralIndexTenantUrl => ReadMirroredString("CentralIndexTenantUrl", string.Empty);

        /// <summary>
        /// Publisher 2018 and later for ProjectWise will use a new indexing scanner which does not provide as much
        /// metadata for sites created with ValvaRo. When a non-ValvaRo sites is detected, this will still use
        /// the legacy indexer
        /// </summary>
        public static bool UseLegacyProjectWiseIndexing => ReadMirroredBoolean("UseLegacyProjectWiseIndexing", true);

        public static bool CentralIndexIndexerProjectwiseEnabled => ReadMirroredBoolean("CentralIndexIndexerProjectwiseEnabled", false);

        public static string CentralIndexIndexerProjectwiseTenantUrl => ReadMirroredString("CentralIndexIndexerProjectwiseTenantUrl", string.Empty);

        #region Hybrid Search
        /// <summary>
        /// Checks if a central index should be used when querying content
        /// </summary>
        public static bool HybridSearchEnabled => ReadMirroredBoolean("HybridSearchEnabled", false);

        /// <summary>
        /// Hosting site for the central index
        /// </summary>
        public static string HybridSearchTenantUrl => ReadMirroredString("HybridSearchTenantUrl", string.Empty);
        #endregion
        /// <summary>
        /// Verifies that the input is a valid directory, it is not null or empty and the input is not the root folder.
        /// This verification will also check for a Physical Machine installation in the registry if the installation 
        /// was performed on a per-machine basis.
        /// </summary>
        /// <param name="redirectedRoot"></param>
        /// <returns></returns>
        public static string VerifyRedirectedDirectory(string redirectedRoot)
        {
            // Check if installed for all users or installed by user from registry
            if (VerifyPhysicalMachineRegistryKeyValue(Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32)))
            {
                // The 32-bit registry view is used for both hives, so a 64-bit process still reads
                // the same keys a 32-bit installer wrote. HKLM is checked first: a per-machine
                // "PhysicalMachine" flag disables redirection for every user.
                return string.Empty;
            }
            if (VerifyPhysicalMachineRegistryKeyValue(Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32)))
            {
                // A per-user flag in HKCU disables redirection as well. Redirection survives only
                // when neither hive sets the flag to true.
                return string.Empty;
            }
            // The input is returned as given; no directory existence or root-folder check is
            // performed here.
            return redirectedRoot;
        }

        /// <summary>
        /// Reads the "PhysicalMachine" value under the product key of the given hive. It returns
        /// false when the key or value is absent.
        /// </summary>
        private static bool VerifyPhysicalMachineRegistryKeyValue(RegistryKey registryBase)
        {
            var boolResult = false;
            const string regPath = @"Software\Pellenex\ValvaRo";
            // The key is opened read-only and is not disposed here; the base key passed in is not
            // disposed either.
            var regKeyPellenex = registryBase.OpenSubKey(regPath);
            if (regKeyPellenex != null)
            {
                var regItem = regKeyPellenex.GetValue("PhysicalMachine");
                if (regItem != null)
                {
                    // Convert.ToBoolean accepts a numeric value (non-zero is true) or the strings
                    // "True"/"False". Any other string throws FormatException. Through
                    // Redirected_RootDirectory that exception is caught, and the expanded path is
                    // returned unchanged.
                    return Convert.ToBoolean(regItem, InvariantCulture);
                }
            }

            return boolResult;
        }

        /// <summary>
        /// Rewrites one key=value pair in the per-user EmailFiling.cfg under the roaming
        /// application data folder. It does nothing when the file does not exist, and every
        /// exception is swallowed. Callers get no signal whether the write happened.
        /// </summary>
        public static void WriteConfigSetting(string key, string value)
        {
            try
            {
                // The path is built per user from ApplicationData, so a per-machine installation
                // still writes to the current user's roaming profile.
                var efc = Path.Combine(Environment.GetFolderPath(SpecialFolder.ApplicationData), "Pellenex", "ValvaRo", "EmailFiling.cfg");

                // Missing file is a silent no-op; the method never creates the configuration file.
                if (!File.Exists(efc))
                    return;

                // The file is read and written back as UTF-16 (Encoding.Unicode). Changing either
                // encoding alone would corrupt the file for the other side.
                var newLines = new List<string>(File.ReadAllLines(efc, Encoding.Unicode));

                var found = false;
                for (var index = 0; index < newLines.Count; index++)
                {
                    var currentLine = newLines[index];

                    // Leading '#' and '*' markers are stripped only for matching, so a
                    // commented-out or flagged entry such as "#*Key=old" is still recognised as
                    // the line for Key.
                    var trimmed = currentLine.TrimStart(new[] { '#', '*' });

                    // Matching needs the key followed directly by '=' and ignores case. "Key =x"
                    // (with a space) or "KeyExtra=x" does not match, but "KEY=x" does.
                    if (!trimmed.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Recovers exactly the stripped marker characters. For example, currentLine
                    // "#*Key=old" gives trimmed "Key=old", and the prefix is "#*" (9 - 7 = 2
                    // chars).
                    var prefix = currentLine.Substring(0, currentLine.Length - trimmed.Length);

                    // The original markers are kept, so "#*Key=old" becomes "#*Key=new" and a
                    // commented-out entry stays commented. The key is written with the caller's
                    // casing, not the file's.
                    newLines[index] = prefix + key + "=" + value;

                    found = true;
                    // Only the first matching line is replaced; any later duplicates of the same
                    // key are left unchanged.
                    break;
                }

                // When no line matches, the pair is appended at the end of the file. A key that
                // appears only with a different spacing therefore ends up in the file twice.
                if (!found)
                    newLines.Add(key + "=" + value);

                // The whole file is rewritten in place, not via a temporary file.
                File.WriteAllLines(efc, newLines, Encoding.Unicode);
            }
            catch
            {
                // what can be done?
            }
        }

    }
}
