using System.ComponentModel;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// What the migration worker gets for one batch: the batch, where to file it, and the client
    /// for its export protocol.
    /// </summary>
    internal class ThreadPackage
    {
        public Batch Batch { get; set; }
        public string ApiBase { get; set; }
        public string Token { get; set; }
        public BackgroundWorker Worker { get; set; }
        public EmailMigrator EmailMigrator { get; set; }
        public ExchangeService ExchangeService { get; set; }
        public GraphServiceClient GraphClient { get; set; }
    }
}
