/*
 * Defines telemetry error codes with fixed, explicit numeric values.
 */
namespace ValvaRo.Authentication.Credential
{
    public enum TelemetryErrorCodes
    {
        SHAREPOINT_GENERATED_TOKEN_MATCHES_EXISTING = 210,
    }
}
