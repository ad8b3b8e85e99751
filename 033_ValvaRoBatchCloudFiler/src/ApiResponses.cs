using System.Collections.Generic;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Reply of validateuser on success.
    /// </summary>
    internal class ApiEndpointResponseOK
    {
        public string ApiBase { get; set; }
        public string Alert { get; set; }
    }

    /// <summary>
    /// Reply of validateuser on failure.
    /// </summary>
    internal class ApiEndpointResponseError
    {
        public string Error { get; set; }
    }

    /// <summary>
    /// Reply of api/file when the item was filed: one profiling entry per item.
    /// </summary>
    internal class FilingResponseOK
    {
        public List<FilingProfiling> ProfilingList { get; set; }
    }

    internal class FilingProfiling
    {
        public FilingProfilingTimes ProfilingTimes { get; set; }
    }

    internal class FilingProfilingTimes
    {
        public string Filename { get; set; }
        public double ConnectingTime { get; set; }
        public double GettingPropertiesTime { get; set; }
        public double DownloadingTime { get; set; }
        public double UploadingTime { get; set; }
        public double TotalTime { get; set; }
    }

    /// <summary>
    /// Reply of api/file with status 500.
    /// </summary>
    internal class FilingResponseInternalServerError
    {
        public string Class { get; set; }
        public string Format { get; set; }
        public List<FilingError> ErrorList { get; set; }
    }

    internal class FilingError
    {
        public string Type { get; set; }
        public string Context { get; set; }
    }
}
