/*
 * Exposes API key values; FileEmail, ValidateUser and GetLocations each return the same value as
 * EWSBatchFilerAPIKey.
 */
namespace ValvaRo.BatchCloudFiler
{
    static class ApiKeys
    {
        public static string EWSBatchFilerAPIKey { get; } = "YOUR-API-KEY";
        public static string FileEmail { get; } = EWSBatchFilerAPIKey;
        public static string ValidateUser { get; } = EWSBatchFilerAPIKey;
        public static string GetLocations { get; } = EWSBatchFilerAPIKey;
    }
}
