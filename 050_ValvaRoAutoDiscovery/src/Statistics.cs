using System;

namespace ValvaRo.AutoDiscovery
{
    /// <summary>
    /// Provides a wrapper around statistics for the auto discovery process.
    /// </summary>
    public static class Statistics
    {
        #region OneDrive Statistics

        public static int OneDrive_LocationsDiscovered { get; set; } = 0;
        /// <summary>
        /// DateTime.MinValue marks a start time that has not been set yet; elapsed time measured
        /// from it would span about two thousand years.
        /// </summary>
        public static DateTime OneDrive_DiscoveryStartTime { get; set; } = DateTime.MinValue;
        public static int OneDrive_EmailFoldersCreated { get; set; } = 0;
        public static int OneDrive_BadGatewayErrors { get; set; } = 0;
        public static int OneDrive_OtherErrors { get; set; } = 0;

        #endregion
        #region Teams Statistics

        public static int Teams_LocationsDiscovered { get; set; } = 0;
        public static DateTime Teams_DiscoveryStartTime { get; set; } = DateTime.MinValue;
        public static int Teams_EmailFoldersCreated { get; set; } = 0;
        public static int Teams_ChannelFoldersCreated { get; set; } = 0;
        public static int Teams_NotFoundErrors { get; set; } = 0;
        public static int Teams_BadGatewayErrors { get; set; } = 0;
        public static int Teams_ForbiddenErrors { get; set; } = 0;
        public static int Teams_AccessDeniedErrors { get; set; } = 0;
        public static int Teams_OtherErrors { get; set; } = 0;

        #endregion
        #region SharePoint Statistics

        public static int SharePoint_LocationsDiscovered { get; set; } = 0;
        public static DateTime SharePoint_DiscoveryStartTime { get; set; } = DateTime.MinValue;
        public static DateTime SharePoint_SetupDiscoveryStartTime { get; set; } = DateTime.MinValue;
        public static int SharePoint_SetupInitialQueryCount { get; set; } = 0;
        public static int SharePoint_SetupInitialLocationsDiscovered { get; set; } = 0;

        #region Discovery

        public static int SharePoint_SiteQueries { get; set; } = 0;
        public static int SharePoint_DocLibQueries { get; set; } = 0;
        public static int SharePoint_FolderQueries { get; set; } = 0;
        public static int SharePoint_SiteLevelIssues { get; set; } = 0;
        public static int SharePoint_DocLibLevelIssues { get; set; } = 0;
        public static int SharePoint_FolderLevelIssues { get; set; } = 0;
        public static int SharePoint_ItemsNotFound { get; set; } = 0;

        #endregion
        #region Metadata

        public static DateTime SharePoint_Metadata_IterationStartTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The number of columns that ValvaRo defines and manages.
        /// </summary>
        public static int SharePoint_Metadata_ValvaRoColumnsCount { get; set; } = 0;
        public static int SharePoint_Metadata_ColumnsAdded { get; set; } = 0;
        public static int SharePoint_Metadata_ColumnsIndexed { get; set; } = 0;
        public static int SharePoint_Metadata_ColumnsNotIndexed { get; set; } = 0;
        public static int SharePoint_Metadata_ColumnsSkipped { get; set; } = 0;
        public static int SharePoint_Metadata_InsufficientIndexedColumnSpaceCount { get; set; } = 0;
        public static int SharePoint_Metadata_QueryIssues { get; set; } = 0;
        public static int SharePoint_Metadata_SampleFilesUploaded { get; set; } = 0;
        public static int SharePoint_Metadata_SampleFilesUpdated { get; set; } = 0;
        public static int SharePoint_Metadata_IterationsSucceeded { get; set; } = 0;
        public static int SharePoint_Metadata_IterationsFailed { get; set; } = 0;
        public static int SharePoint_Metadata_LegacyColumnsDeleted { get; set; } = 0;

        #endregion

        #endregion
        #region FileSystem Statistics

        public static int FileSystem_LocationsDiscovered { get; set; } = 0;
        public static DateTime FileSystem_DiscoveryStartTime { get; set; } = DateTime.MinValue;
        public static int FileSystem_ForbiddenErrors { get; set; } = 0;
        public static int FileSystem_UnknownErrors { get; set; } = 0;
        public static int FileSystem_InvalidDirectories { get; set; } = 0;
        public static int FileSystem_InaccessibleDirectories { get; set; } = 0;

        #endregion
        #region ProjectWise Statistics

        public static int ProjectWise_LocationsDiscovered { get; set; } = 0;
        public static int ProjectWise_FoldersDiscovered { get; set; } = 0;
        public static int ProjectWise_FoldersProcessed { get; set; } = 0;
        public static DateTime ProjectWise_DiscoveryStartTime { get; set; } = DateTime.MinValue;
        public static int ProjectWise_Queries { get; set; } = 0;
        public static int ProjectWise_Errors { get; set; } = 0;
        public static int ProjectWise_DataSourcesValidated { get; set; } = 0;
        public static DateTime ProjectWise_UserCache_GenerationStartTime { get; set; } = DateTime.MinValue;
        public static int ProjectWise_UserCache_Users { get; set; } = 0;
        public static int ProjectWise_UserCache_Groups { get; set; } = 0;
        public static int ProjectWise_UserCache_AccessListsProcessed { get; set; } = 0;
        public static int ProjectWise_UserCache_AccessListsTotal { get; set; } = 0;

        #endregion

        /// <summary>
        /// The setup and metadata fields are left untouched here; ResetMetadataStatistics covers
        /// the metadata group, while the setup fields have no reset.
        /// </summary>
        public static void ResetSharePointStatistics()
        {
            SharePoint_LocationsDiscovered = 0;
            SharePoint_DiscoveryStartTime = DateTime.MinValue;

            SharePoint_SiteQueries = 0;
            SharePoint_DocLibQueries = 0;
            SharePoint_FolderQueries = 0;

            SharePoint_SiteLevelIssues = 0;
            SharePoint_DocLibLevelIssues = 0;
            SharePoint_FolderLevelIssues = 0;
            SharePoint_ItemsNotFound = 0;
        }

        /// <summary>
        /// Resets the ProjectWise start time but leaves ProjectWise_UserCache_GenerationStartTime
        /// at its previous value.
        /// </summary>
        public static void ResetProjectWiseStatistics()
        {
            ProjectWise_DiscoveryStartTime = DateTime.MinValue;
            ProjectWise_LocationsDiscovered = 0;
            ProjectWise_FoldersDiscovered = 0;
            ProjectWise_FoldersProcessed = 0;
            ProjectWise_Queries = 0;
            ProjectWise_Errors = 0;
            ProjectWise_DataSourcesValidated = 0;

            ProjectWise_UserCache_Users = 0;
            ProjectWise_UserCache_Groups = 0;
            ProjectWise_UserCache_AccessListsProcessed = 0;
            ProjectWise_UserCache_AccessListsTotal = 0;
        }

        /// <summary>
        /// This is separate from ResetSharePointStatistics, so a discovery reset leaves the
        /// metadata counts as they were, and the reverse.
        /// </summary>
        public static void ResetMetadataStatistics()
        {
            SharePoint_Metadata_IterationStartTime = DateTime.MinValue;

            SharePoint_Metadata_ValvaRoColumnsCount = 0;
            SharePoint_Metadata_ColumnsAdded = 0;
            SharePoint_Metadata_ColumnsIndexed = 0;
            SharePoint_Metadata_ColumnsNotIndexed = 0;
            SharePoint_Metadata_ColumnsSkipped = 0;
            SharePoint_Metadata_InsufficientIndexedColumnSpaceCount = 0;
            SharePoint_Metadata_QueryIssues = 0;
            SharePoint_Metadata_SampleFilesUploaded = 0;
            SharePoint_Metadata_SampleFilesUpdated = 0;
            SharePoint_Metadata_IterationsSucceeded = 0;
            SharePoint_Metadata_IterationsFailed = 0;
            SharePoint_Metadata_LegacyColumnsDeleted = 0;
        }

        /// <summary>
        /// Called by TeamsWindow before each run, so the counts shown there begin at zero.
        /// </summary>
        public static void ResetTeamsStatistics()
        {
            Teams_DiscoveryStartTime = DateTime.MinValue;

            Teams_LocationsDiscovered = 0;
            Teams_EmailFoldersCreated = 0;
            Teams_ChannelFoldersCreated = 0;

            Teams_NotFoundErrors = 0;
            Teams_BadGatewayErrors = 0;
            Teams_ForbiddenErrors = 0;
            Teams_AccessDeniedErrors = 0;
            Teams_OtherErrors = 0;
        }

        public static void ResetFileSystemStatistics()
        {
            FileSystem_LocationsDiscovered = 0;
            FileSystem_DiscoveryStartTime = DateTime.MinValue;
            FileSystem_ForbiddenErrors = 0;
            FileSystem_UnknownErrors = 0;
            FileSystem_InvalidDirectories = 0;
            FileSystem_InaccessibleDirectories = 0;
        }

        /// <summary>
        /// Called by OneDriveWindow before each run, and it must clear every OneDrive counter that
        /// window displays.
        /// </summary>
        public static void ResetOneDriveStatistics()
        {
            OneDrive_DiscoveryStartTime = DateTime.MinValue;
            OneDrive_LocationsDiscovered = 0;
            OneDrive_EmailFoldersCreated = 0;
            OneDrive_BadGatewayErrors = 0;
            OneDrive_OtherErrors = 0;
        }
    }
}
