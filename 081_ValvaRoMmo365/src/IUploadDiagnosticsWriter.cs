/*
 * Diagnostics sink for upload payload JSON, with an Enabled flag that callers can check.
 */
namespace ValvaRo.Mmo365
{
    public interface IUploadDiagnosticsWriter
    {
        bool Enabled { get; }

        void Write(string payloadJson);
    }
}
