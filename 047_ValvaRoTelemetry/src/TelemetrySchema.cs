namespace ValvaRo.Telemetry
{
    /// <summary>
    /// Centralised string constants for Gainsight PX event names, property keys,
    /// global context keys, and user attribute keys.
    ///
    /// All PX-specific strings live here so the rest of the codebase references
    /// symbolic names rather than raw literals. If the analytics backend changes
    /// (e.g. swapping Gainsight for a different provider) only this file needs updating.
    /// </summary>
    public static class TelemetrySchema
    {
        /// <summary>
        /// Event names passed to Track. "session_started" is also written literally inside
        /// Identify.
        /// </summary>
        public static class Events
        {
            public const string SessionStarted      = "session_started";

            public const string FilingDialogOpened  = "filing_dialog_opened";

            public const string FilingDialogAbandoned   = "filing_dialog_abandoned";

            public const string EmailFiled              = "email_filed";

            public const string EmailFiledQuickmenu     = "email_filed_quickmenu";

            /// <summary>
            /// Unlike the other event names, this one is not snake_case.
            /// </summary>
            public const string EmailFiledPreAggregated = "EmailFiled_DailyPreAggregatedData";

            public const string EmailFiledOnSend        = "email_filed_on_send";

            public const string SearchExecuted          = "search_executed";

        }

        public static class EventProperties
        {
            public const string FilingMode                   = "filing_mode";
            public const string TriggerType                  = "trigger_type";
            public const string IsMultiLocation              = "is_multi_location";
            public const string LocationsSelectedCount       = "locations_selected_count";
            public const string AvailableSuggestionsCount    = "available_suggestions_count";
            public const string IsSuggestedLocation          = "is_suggested_location";
            public const string SuggestionRank               = "suggestion_rank";
            public const string DestinationType              = "destination_type";

            /// <summary>
            /// Values for the destination_type property.
            /// </summary>
            public const string DestSharePoint   = "sharepoint";
            public const string DestFileSystem   = "filesystem";
            public const string DestProjectWise  = "projectwise";
            public const string DestOutlook      = "outlook";
            public const string DestProcore      = "procore";
            public const string DestSynergy      = "synergy";
            public const string DestViewPoint    = "viewpoint";
            public const string DestTeams        = "teams";
            public const string DestOneDrive     = "onedrive";
            public const string DestQeep    = "qeep";
        }

        /// <summary>
        /// Keys match the literal names used in SetGlobalContext and must stay in step with them.
        /// </summary>
        public static class GlobalContext
        {
            public const string NowMode = "NowMode";
            /// <summary>Attached to every event via SetContext.</summary>
            public const string AppVersion      = "Version";
            /// <summary>
            /// Set from the InstalledProductInfo values.
            /// </summary>
            public const string Product     = "Product";
            public const string ProductCode = "ProductCode";

            /// <summary>"trial" | "subscription" | "oem" | "unknown"</summary>
            public const string LicenseType  = "LicenseType";

            /// <summary>"new" | "migration" | "upgrade" | "unknown"</summary>
            public const string InstallType  = "InstallationType";

            /// <summary>"connection_string" | "service_account" | "active_directory" | "unknown"</summary>
            public const string AuthMethod   = "AuthMethod";

            /// <summary>Process architecture, e.g. "x86" or "x64"</summary>
            public const string Architecture      = "Architecture";

            /// <summary>OS architecture, e.g. "x86" or "x64"</summary>
            public const string OsArchitecture    = "OsArchitecture";

            /// <summary>OS version string, e.g. "Microsoft Windows NT 10.0.19045.0"</summary>
            public const string OperatingSystem   = "OperatingSystem";

            /// <summary>UI culture name, e.g. "en-US"</summary>
            public const string Language          = "Language";

            // --- OS registry ---

            /// <summary>e.g. "Windows 10 Pro" — from the registry</summary>
            public const string ProductName       = "ProductName";
            /// <summary>e.g. "19045" — from the registry</summary>
            public const string CurrentBuild      = "CurrentBuild";
            /// <summary>e.g. "2009" — from the registry</summary>
            public const string ReleaseId         = "ReleaseId";
            /// <summary>e.g. "5739" — from the registry</summary>
            public const string Ubr               = "Ubr";

            // --- Outlook / Click-to-Run registry ---

            /// <summary>e.g. "x64" — from the registry</summary>
            public const string CtrPlatform       = "CtrPlatform";
            /// <summary>e.g. "16.0.17931.20361" — from the registry</summary>
            public const string CtrVersion        = "CtrVersion";
            /// <summary>Update channel identifier — from the registry</summary>
            public const string CtrUpdateChannel  = "CtrUpdateChannel";
            /// <summary>e.g. "O365ProPlusRetail" — from the registry</summary>
            public const string CtrProductReleaseIds = "CtrProductReleaseIds";
            /// <summary>e.g. "en-us" — from the registry</summary>
            public const string CtrClientCulture  = "CtrClientCulture";
        }

        /// <summary>
        /// Keys match the literal custom attribute names used in Identify.
        /// </summary>
        public static class UserAttributes
        {
            /// <summary>Required by PX</summary>
            public const string Email          = "email";
            /// <summary>ValvaRo version</summary>
            public const string AppVersion     = "appversion";
            /// <summary>"trial" | "subscription" | "oem" | "unknown"</summary>
            public const string UserLicenseType = "userlicensetype";
            /// <summary>
            /// Identify does not set this attribute.
            /// </summary>
            public const string UserRole        = "userrole";
            /// <summary>"connection_string" | "service_account" | "active_directory"</summary>
            public const string UserAuthMethod  = "userauthmethod";
        }
    }
}
