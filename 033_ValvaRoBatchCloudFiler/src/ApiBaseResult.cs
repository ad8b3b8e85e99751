/*
 * Carries an API base and a message; the Has flags treat null, empty or whitespace text as absent.
 */
namespace ValvaRo.BatchCloudFiler
{
    class ApiBaseResult
    {
        public string ApiBase { get; set; } = "";
        public string Message { get; set; } = "";

        public bool HasApiBase => !string.IsNullOrWhiteSpace(ApiBase);
        public bool HasMessage => !string.IsNullOrWhiteSpace(Message);
        public bool HasError { get; set; }
    }
}
