/*
 * Moves a batch of emails from an Exchange source into SharePoint through a filing web API,
 * running on a BackgroundWorker thread. MigrateBatch first enumerates the source if the batch
 * holds no migration records yet. It walks either public folders over EWS or shared-mailbox
 * folders over Graph, and stores one record per message id. It then calls
 * MigrateEmailsToSharePoint repeatedly until _allFilingCompleted is set; each call posts one
 * filing request per pending record and writes the outcome and a JSON attempt counter back through
 * the MigrationStore. State carried between those calls lives in instance fields, and progress is
 * signalled to the worker's handler through ReportProgress percentage values used as codes.
 */
using ValvaRo.Authentication;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;
using FolderView = Microsoft.Exchange.WebServices.Data.FolderView;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Keeps the state of a batch run in fields shared by the enumeration and filing methods.
    /// </summary>
    class EmailMigrator
    {
        /// <summary>
        /// When true, the next MigrateEmailsToSharePoint call recounts the records, drops finished
        /// or exhausted ones and decides whether anything is left. It is cleared after that first
        /// pass, so later passes refile the surviving list as it stands.
        /// </summary>
        private bool _countEmails = true;

        /// <summary>
        /// Set once the ordinary list has drained while items remain in _timeoutMigrationList. The
        /// next pass then files that list with a 300 second client timeout instead of 30.
        /// </summary>
        private bool _increasedTimeOutIteration = false;

        /// <summary>
        /// Short timeouts tolerated per item before it moves to the long-timeout list. The test is
        /// "greater than", so the third consecutive short timeout moves it.
        /// </summary>
        private int _shortTimeoutAllowedAttempts = 2;

        /// <summary>
        /// Attempts tolerated for a repeated error before the item leaves the run. The test is
        /// "greater than", so the sixth identical failure in a row drops it.
        /// </summary>
        private int _errorRetryAllowedAttempts = 5;

        /// <summary>
        /// Lower limit used only for 504 and 499 responses: an item is dropped there when its count
        /// reaches 4 or 5.
        /// </summary>
        private int _gatewayTimeoutOr499AllowedAttempts = 3;

        /// <summary>
        /// Progress totals, recomputed from record statuses on the counting pass and then
        /// incremented per response.
        /// </summary>
        private int _emailsInBatch = 0;

        private int _emailsSucceeded = 0;

        private int _emailsFailed = 0;

        /// <summary>
        /// Ends the while loop in MigrateBatch; set on completion, on cancellation and on an
        /// unexpected error during filing.
        /// </summary>
        private bool _allFilingCompleted = false;

        /// <summary>
        /// Refetched before every filing request.
        /// </summary>
        private string _graphToken = "";

        private string _exchangeToken = "";

        /// <summary>
        /// Cleared only when an item times out on the long-timeout pass. In that case the batch is
        /// not marked Complete, and progress 99 is reported instead of 100.
        /// </summary>
        private bool _allFilingSucceeded = true;

        /// <summary>
        /// Built once in the constructor and reused by every FindFolders call in the EWS walk.
        /// </summary>
        private FolderView _folderView;

        /// <summary>
        /// Records still to file in the current pass. Items are removed as they succeed or run out
        /// of attempts, and any left over are filed again on the next call.
        /// </summary>
        private List<Migration> _migrationList = new List<Migration>();

        /// <summary>
        /// Items whose timeouts went past the short limit; they are filed last, in the long-timeout
        /// pass. During that pass _migrationList refers to this same list object, so a removal from
        /// one shows in the other.
        /// </summary>
        private List<Migration> _timeoutMigrationList = new List<Migration>();

        /// <summary>
        /// Filled by both enumerations in pre-order, each folder added before its subfolders,
        /// holding the folder's path and message ids.
        /// </summary>
        private List<EmailFolder> _emailFolderList = new List<EmailFolder>();

        /// <summary>
        /// Running counts reported while enumerating; reset at the start of each enumeration.
        /// </summary>
        private int _folderCount = 0;

        private int _emailCount = 0;

        private MigrationStore _migrationStore;

        /// <summary>
        /// Graph $select lists: folder requests return only the id and display name, and message
        /// requests only the id.
        /// </summary>
        private readonly string[] _mailFolderSelectExpression = { "id", "displayName" };

        private readonly string[] _messageSelectExpression = { "id" };

        public EmailMigrator(MigrationStore migrationStore)
        {
            _migrationStore = migrationStore;
            // A page size of Int32.MaxValue asks for all child folders in one FindFolders call, so
            // the EWS walk never pages through folders.
            _folderView = new FolderView(Int32.MaxValue);
            // The walk needs only two properties: the id to reach the next level and the display
            // name to build the path.
            _folderView.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            _folderView.PropertySet.Add(FolderSchema.DisplayName);
            // Shallow traversal returns direct children only; deeper levels come from the
            // recursion in EnumerateEmailsInPublicFolder.
            _folderView.Traversal = FolderTraversal.Shallow;
        }

        /// <summary>
        /// Enumeration runs only when the batch has no stored migration records. When records
        /// already exist, filing resumes from their stored statuses instead of listing the source
        /// again.
        /// </summary>
        public async Task MigrateBatch(ThreadPackage threadPackage)
        {
            BackgroundWorker worker = threadPackage.Worker;
            try
            {
                // The working copy that later passes shrink as items are filed or dropped.
                _migrationList = threadPackage.Batch.MigrationList.ToList();
                if (!_migrationList.Any())
                {
                    Logger.Log("ENUMERATION START", true);
                    switch (threadPackage.Batch.ExportProtocol)
                    {
                        case ExportProtocol.ExchangePublicFolderEWS:
                            Logger.Log("Export Protocol: Exchange Public Folder using EWS");
                            await EnumerateExchangePublicFolderEmails(threadPackage);
                            break;
                        case ExportProtocol.ExchangeSharedMailboxGraph:
                            Logger.Log("Export Protocol: Exchange Shared Mailbox using Graph");
                            await EnumerateExchangeSharedMailboxEmails(threadPackage);
                            break;
                        default:
                            // Thrown inside the try, so the catch below logs it and reports
                            // failure.
                            throw new NotSupportedException("Export protocol not supported");
                    }
                    Logger.Log("ENUMERATION END");
                }

                Logger.Log("MIGRATION START", true);
                // Forces the counting and filtering block on the first filing call.
                _countEmails = true;
                // Each call files one pass. The loop repeats until a call sets
                // _allFilingCompleted, and this repetition carries the retries of failed items and
                // the long-timeout pass.
                while (_allFilingCompleted == false)
                {
                    switch (threadPackage.Batch.ImportProtocol)
                    {
                        case ImportProtocol.SharePoint:
                            Logger.Log("Import Protocol: SharePoint");
                            await MigrateEmailsToSharePoint(threadPackage);
                            break;
                        default:
                            throw new NotSupportedException("Import protocol not supported");
                    }
                }
                Logger.Log("MIGRATION END", true);
            }
            catch (Exception exception)
            {
                Logger.Log("Migration Failed:" + Environment.NewLine + exception.Message + Environment.NewLine + exception.StackTrace);
                // Progress 0 signals failure to the worker's handler; the batch status is not
                // changed here.
                worker.ReportProgress(0);
                return;
            }
        }

        /// <summary>
        /// One filing pass. The first call filters the records and may finish the batch at once
        /// without a request. Each later call refiles what is left in _migrationList, or the
        /// timeout list once _increasedTimeOutIteration is set.
        /// </summary>
        public async Task MigrateEmailsToSharePoint(ThreadPackage package)
        {
            BackgroundWorker worker = package.Worker;

            if (_countEmails)
            {
                _emailsInBatch = _migrationList.Count;

                // Records already finished in an earlier run are counted, so progress starts from
                // where the batch stood.
                _emailsSucceeded = _migrationList.Where(m => m.Status == MigrationStatus.Succeeded).Count();
                _emailsFailed = _migrationList.Where(m => m.Status == MigrationStatus.Failed).Count();

                // Succeeded records are dropped, and the rest are sorted by Status, descending.
                // Because the filing loop walks from the end, the entries sorted last are filed
                // first.
                _migrationList = _migrationList.Where(m => m.Status != MigrationStatus.Succeeded).OrderByDescending(m => m.Status).ToList();

                // Walking backward lets RemoveAt(i) run without skipping the entry that would move
                // into slot i.
                for (int i = _migrationList.Count - 1; i > -1; i--)
                {
                    // The leading quote matches the error value that UpdateMigrationError writes.
                    // For example, {"attempts":1,"error":"Timeout"} moves to the long-timeout
                    // list, while a "Long Timeout" record does not match.
                    if (_migrationList[i].Status == MigrationStatus.Failed &&
                        _migrationList[i].StatusInfo.Contains("\"Timeout") &&
                        int.Parse(JObject.Parse(_migrationList[i].StatusInfo)["attempts"].ToString()) > 0)
                    {
                        _timeoutMigrationList.Add(_migrationList[i]);
                        _migrationList.RemoveAt(i);
                    }
                }

                for (int i = _migrationList.Count - 1; i > -1; i--)
                {
                    if (_migrationList[i].Status == MigrationStatus.Failed)
                    {
                        // Missing and Corrupted records failed for reasons a retry cannot change,
                        // so they are left out of this run.
                        if (_migrationList[i].StatusInfo.Contains("\"Corrupted") || _migrationList[i].StatusInfo.Contains("\"Missing"))
                        {
                            _migrationList.RemoveAt(i);
                        }
                    }
                }

                for (int i = _migrationList.Count - 1; i > -1; i--)
                {
                    // Records with blank StatusInfo, such as new ones, skip the parse. A Failed
                    // record whose count is above 5 is left out.
                    if (!String.IsNullOrWhiteSpace(_migrationList[i].StatusInfo))
                    {
                        if (_migrationList[i].Status == MigrationStatus.Failed &&
                            int.Parse(JObject.Parse(_migrationList[i].StatusInfo)["attempts"].ToString()) > _errorRetryAllowedAttempts)
                        {
                            _migrationList.RemoveAt(i);
                        }
                    }
                }

                // Anything left in either list means work remains. Otherwise the batch is stored
                // as Complete and the call returns without sending any request.
                if (_migrationList.Count > 0 || _timeoutMigrationList.Count > 0)
                {
                    ProgressUserState progressUserState = new ProgressUserState
                    {
                        EmailsTotalCount = _emailsInBatch,
                        EmailsFailedCount = _emailsFailed,
                        EmailsSucceededCount = _emailsSucceeded
                    };
                    // Progress 5 carries the starting totals; 25 follows once the batch is stored
                    // as InProgress.
                    worker.ReportProgress(5, progressUserState);

                    package.Batch.Status = BatchStatus.InProgress;
                    _migrationStore.UpdateBatch(package.Batch);
                    worker.ReportProgress(25);
                }
                else
                {
                    _allFilingCompleted = true;

                    package.Batch.Status = BatchStatus.Complete;
                    package.Batch.DateCompleted = DateTime.Now;
                    _migrationStore.UpdateBatch(package.Batch);
                    worker.ReportProgress(100);
                    return;
                }

                // Later calls skip this block and refile the surviving list.
                _countEmails = false;
            }
            else if (_increasedTimeOutIteration)
            {
                // From here both fields point at the same list object.
                _migrationList = _timeoutMigrationList;
            }

            String filingRequestUrl = package.ApiBase + "api/file";
            Uri uri = new Uri(filingRequestUrl);

            string host = "";
            if (package.Batch.ExportProtocol == ExportProtocol.ExchangePublicFolderEWS)
            {
                // Strips the path from the EWS URL, leaving the scheme and host that public-folder
                // filing requests carry.
                host = package.ExchangeService.Url.AbsoluteUri.Replace(package.ExchangeService.Url.AbsolutePath, "");
            }

            string mailboxSmtpAddress = "";
            if (package.Batch.ExportProtocol == ExportProtocol.ExchangeSharedMailboxGraph)
            {
                // Shared-mailbox batches carry the mailbox address in ExportInfo under
                // mailboxSmtp.
                mailboxSmtpAddress = JObject.Parse(package.Batch.ExportInfo)["mailboxSmtp"].ToString();
            }

            SharePointImportLocation importLocation = new SharePointImportLocation(package.Batch.ImportInfo);

            // Idle connections are kept for 300000 ms (five minutes), and TLS 1.0, 1.1 and 1.2 are
            // allowed. Both are static ServicePointManager settings, so they apply to the whole
            // process.
            ServicePointManager.MaxServicePointIdleTime = 300000;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpResponseMessage response = null;
            using (HttpClient client = new HttpClient())
            {
                // 30 seconds per request on normal passes, 300 seconds on the long-timeout pass.
                client.Timeout = TimeSpan.FromSeconds(_increasedTimeOutIteration ? 300 : 30);

                try
                {
                    // The loop runs from the end, so RemoveAt(i) on the current item leaves the
                    // indexes still to visit unchanged.
                    for (int i = _migrationList.Count - 1; i > -1; i--)
                    {
                        // Cancellation ends the run with progress 50. The batch status is left as
                        // stored, so unfiled records stay pending.
                        if (worker.CancellationPending)
                        {
                            Logger.Log("MIGRATION CANCELLED", false);
                            _allFilingCompleted = true;
                            _increasedTimeOutIteration = false;
                            worker.ReportProgress(50);
                            return;
                        }

                        // Kept only for the duration lines written to the log.
                        DateTime filingStartTime = DateTime.Now;

                        Logger.Log("FILING START: " + _migrationList[i].ItemId, true);

                        // Tokens are fetched again for every item, so a long run picks up renewed
                        // tokens. A missing token throws, and the outer catch ends the batch.
                        _graphToken = AuthTokens.GetForFirstTenant("Graph");
                        if (string.IsNullOrWhiteSpace(_graphToken))
                        {
                            throw new Exception("Graph Auth Token Not Available");
                        }

                        if (package.Batch.ExportProtocol == ExportProtocol.ExchangePublicFolderEWS)
                        {
                            _exchangeToken = AuthTokens.GetForFirstTenant("Exchange");
                            if (string.IsNullOrWhiteSpace(_exchangeToken))
                            {
                                throw new Exception("Exchange Auth Token Not Available");
                            }
                        }

                        // With RetainHierarchy, the folder path stored in the record's Info at
                        // enumeration is escaped and appended to the library folder. For example,
                        // Inbox/Q1 Reports becomes <folder>/Inbox/Q1%20Reports.
                        string importFolder = importLocation.Folder;
                        if (package.Batch.RetainHierarchy)
                        {
                            JObject JSON = JObject.Parse(_migrationList[i].Info);
                            importFolder = importFolder + "/" + Uri.EscapeUriString(JSON["folder"].ToString());
                        }


                        FilingRequest filingRequest;
                        // Public-folder requests carry the Exchange token and host. Shared-mailbox
                        // requests carry only the Graph token and the mailbox address.
                        switch (package.Batch.ExportProtocol)
                        {
                            case ExportProtocol.ExchangePublicFolderEWS:
                                filingRequest = new PublicFolderToSharePointFilingRequest(
                                _exchangeToken,
                                host,
                                _graphToken,
                                _migrationList[i].ItemId,
                                _migrationList[i].Description,
                                importFolder,
                                importLocation.Site,
                                importLocation.LibraryUrn);
                                break;
                            case ExportProtocol.ExchangeSharedMailboxGraph:
                                filingRequest = new SharedMailboxToSharePointFilingRequest(
                                _graphToken,
                                mailboxSmtpAddress,
                                _migrationList[i].ItemId,
                                _migrationList[i].Description,
                                importFolder,
                                importLocation.Site,
                                importLocation.LibraryUrn);
                                break;
                            default:
                                throw new NotSupportedException("Export protocol not supported");
                        }

                        // The request is serialised to UTF-8 JSON and posted to api/file under
                        // ApiBase.
                        StringContent filingRequestPostData = new StringContent(filingRequest.GetJSONString(), Encoding.UTF8, "application/json");

                        // A token source per request, used below to tell a cancellation tied to
                        // this token apart from the client's own timeout.
                        var cts = new CancellationTokenSource();
                        response = null;
                        try
                        {
                            response = await client.PostAsync(uri, filingRequestPostData, cts.Token);
                        }
                        catch (WebException webException)
                        {
                            Logger.Log("Web Exception: " + webException.Message, false);
                        }
                        catch (TaskCanceledException exception)
                        {
                            // A cancellation carrying this request's token is only logged. The
                            // record is unchanged and stays in the list for the next pass.
                            if (exception.CancellationToken == cts.Token)
                            {
                                Logger.Log("CANCELLED", false);
                                continue;
                            }
                            else
                            {
                                // Any other cancellation is treated as the HttpClient timeout.
                                Logger.Log("TIMEOUT", false);
                                _emailsFailed++;
                                ProgressUserState progressUserState = new ProgressUserState
                                {
                                    EmailsFailedCount = _emailsFailed,
                                    EmailsProcessedCount = _emailsSucceeded + _emailsFailed
                                };
                                // A timeout on the long pass is final: the record gets a Long
                                // Timeout error and leaves the list, and the batch will not be
                                // marked Complete.
                                if (_increasedTimeOutIteration)
                                {
                                    _allFilingSucceeded = false;
                                    UpdateMigrationError(_migrationList[i], "Long Timeout");
                                    _migrationList.RemoveAt(i);
                                    worker.ReportProgress(11, progressUserState);
                                    continue;
                                }
                                else
                                {
                                    // On a normal pass the item stays for retry until its Timeout
                                    // count passes 2. Counts 1 and 2 keep it here; count 3 moves
                                    // it to the long-timeout list.
                                    if (UpdateMigrationError(_migrationList[i], "Timeout") > _shortTimeoutAllowedAttempts)
                                    {
                                        _timeoutMigrationList.Add(_migrationList[i]);
                                        _migrationList.RemoveAt(i);
                                    }
                                    worker.ReportProgress(11, progressUserState);
                                    continue;
                                }
                            }
                        }

                        // After a WebException response is null, and the status check throws, which
                        // ends the batch.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            Logger.Log("SUCCESS", false);
                            Logger.Log("Duration: " + DateTime.Now.Subtract(filingStartTime).TotalSeconds.ToString(), false);
                            _emailsSucceeded++;
                            // Read through .Result below, which blocks until the body has arrived.
                            Task<string> responseRead = response.Content.ReadAsStringAsync();
                            try
                            {
                                FilingResponseOK filingResponse = JsonConvert.DeserializeObject<FilingResponseOK>(responseRead.Result);
                                ProgressUserState progressUserState = new ProgressUserState
                                {
                                    EmailsSucceededCount = _emailsSucceeded,
                                    EmailsProcessedCount = _emailsSucceeded + _emailsFailed
                                };
                                // StatusInfo is replaced by the filename from the first profiling
                                // entry, which also discards any earlier error JSON and resets the
                                // attempt counter.
                                _migrationList[i].StatusInfo = filingResponse.ProfilingList[0].ProfilingTimes.Filename;
                                _migrationList[i].Status = MigrationStatus.Succeeded;
                                // The item leaves the list only if the store accepted the update;
                                // otherwise it is filed again on the next pass.
                                if (_migrationStore.UpdateMigration(_migrationList[i]))
                                {
                                    _migrationList.RemoveAt(i);
                                }
                                // Each timing is summed over all profiling entries in the
                                // response.
                                Logger.Log("Conn:" + filingResponse.ProfilingList.Sum(c => c.ProfilingTimes.ConnectingTime) + " Prop:" + filingResponse.ProfilingList.Sum(g => g.ProfilingTimes.GettingPropertiesTime) + " Down:" + filingResponse.ProfilingList.Sum(d => d.ProfilingTimes.DownloadingTime) + " Up:" + filingResponse.ProfilingList.Sum(u => u.ProfilingTimes.UploadingTime) + " Tot:" + filingResponse.ProfilingList.Sum(t => t.ProfilingTimes.TotalTime));
                                worker.ReportProgress(10, progressUserState);
                                // Each success is followed by a 500 ms pause before the next
                                // request.
                                await Task.Delay(500);
                                continue;
                            }
                            catch (Exception exception)
                            {
                                // Failures here are only logged. An item not yet removed from the
                                // list is filed again on the next pass.
                                Logger.Log(exception);
                                continue;
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            Logger.Log("FAILED", false);
                            Logger.Log("Duration: " + DateTime.Now.Subtract(filingStartTime).TotalSeconds.ToString(), false);
                            _emailsFailed++;
                            // Only the Type of the first entry in the error list decides the
                            // handling below.
                            FilingResponseInternalServerError filingResponse = JsonConvert.DeserializeObject<FilingResponseInternalServerError>(response.Content.ReadAsStringAsync().Result);
                            ProgressUserState progressUserState = new ProgressUserState
                            {
                                EmailsFailedCount = _emailsFailed,
                                EmailsProcessedCount = _emailsSucceeded + _emailsFailed
                            };
                            string error = "";
                            // UnknownError, Missing and Corrupted records leave this run at once.
                            // On later runs the counting filter skips Missing and Corrupted, but
                            // an UnknownError record is retried until its count passes the limit.
                            if (filingResponse.ErrorList[0].Type == null)
                            {
                                error = "UnknownError";
                                UpdateMigrationError(_migrationList[i], error);
                                _migrationList.RemoveAt(i);
                            }
                            else if (filingResponse.ErrorList[0].Type.StartsWith("ErrorItemNotFound"))
                            {
                                error = "Missing";
                                UpdateMigrationError(_migrationList[i], error);
                                _migrationList.RemoveAt(i);
                            }
                            else if (filingResponse.ErrorList[0].Type.StartsWith("ErrorMimeContentConversionFailed"))
                            {
                                error = "Corrupted";
                                UpdateMigrationError(_migrationList[i], error);
                                _migrationList.RemoveAt(i);
                            }
                            else if (filingResponse.ErrorList[0].Type.StartsWith("a:ErrorServerBusy"))
                            {
                                error = "ServerBusy";
                                UpdateMigrationError(_migrationList[i], error);
                                // backOffMilliseconds is not available since we're not using the library anymore.
                                // Thats why we're parsing it from the Type in the JSON object.
                                try
                                {
                                    // The JSON starts at the first '{' in Type, and the wait in
                                    // milliseconds is read from MessageXml.Value.$value.
                                    int backOffMilliseconds = int.Parse(JObject.Parse(filingResponse.ErrorList[0].Type.Substring(filingResponse.ErrorList[0].Type.IndexOf('{')))["MessageXml"]["Value"]["$value"].ToString());
                                    Thread.Sleep(backOffMilliseconds);
                                }
                                catch (Exception)
                                {
                                    // If the back-off cannot be read, the wait is 300000 ms (five
                                    // minutes).
                                    Thread.Sleep(300000);
                                }
                            }
                            else
                            {
                                // The whole description, context included, is the error key.
                                // Attempts therefore only accumulate while successive failures
                                // report exactly the same text.
                                error = "Class:" + filingResponse.Class + " Format:" + filingResponse.Format + " Error:" + filingResponse.ErrorList[0].Type + " Context:" + filingResponse.ErrorList[0].Context;
                                if (UpdateMigrationError(_migrationList[i], error) > _errorRetryAllowedAttempts)
                                {
                                    _migrationList.RemoveAt(i);
                                }
                            }
                            Logger.Log(error, false);
                            worker.ReportProgress(11, progressUserState);
                            continue;
                        }
                        else
                        {
                            Logger.Log("FAILED", false);
                            Logger.Log("Duration: " + DateTime.Now.Subtract(filingStartTime).TotalSeconds.ToString(), false);
                            _emailsFailed++;
                            ProgressUserState progressUserState = new ProgressUserState
                            {
                                EmailsFailedCount = _emailsFailed,
                                EmailsProcessedCount = _emailsSucceeded + _emailsFailed
                            };
                            // The status code's name, such as BadGateway, is the error key, so the
                            // sixth identical status in a row drops the item.
                            int failedAttemptCount = UpdateMigrationError(_migrationList[i], response.StatusCode.ToString());
                            if (failedAttemptCount > _errorRetryAllowedAttempts)
                            {
                                _migrationList.RemoveAt(i);
                            }
                            worker.ReportProgress(11, progressUserState);
                            string error = response.StatusCode.ToString();
                            Logger.Log(error, false);
                            // A 502 waits 5 seconds and a 503 waits 30 seconds before the next
                            // request. The item stays for retry unless its count has passed the
                            // limit.
                            if (response.StatusCode == HttpStatusCode.BadGateway)
                            {
                                Thread.Sleep(5000);
                            }
                            else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                            {
                                Thread.Sleep(30000);
                            }
                            else if (response.StatusCode == HttpStatusCode.GatewayTimeout || response.StatusCode == (HttpStatusCode)499)
                            {
                                // 504 and 499 allow fewer attempts: counts 4 and 5 drop the item
                                // here. The upper bound stops a count above 5, already removed
                                // above, from removing a second entry at the same index.
                                if (failedAttemptCount > _gatewayTimeoutOr499AllowedAttempts && failedAttemptCount <= _errorRetryAllowedAttempts)
                                {
                                    _migrationList.RemoveAt(i);
                                }
                            }
                            continue;
                        }
                    }

                    // A drained list with an empty timeout list finishes the batch. A drained list
                    // with timeouts pending switches the next pass to the long-timeout list. If
                    // items remain, nothing changes and the next call files them again.
                    if (_migrationList.Count == 0)
                    {
                        if (_timeoutMigrationList.Count == 0)
                        {
                            _allFilingCompleted = true;
                            _increasedTimeOutIteration = false;
                            if (_allFilingSucceeded)
                            {
                                package.Batch.Status = BatchStatus.Complete;
                                package.Batch.DateCompleted = DateTime.Now;
                                _migrationStore.UpdateBatch(package.Batch);
                                worker.ReportProgress(100);
                                return;
                            }
                            else
                            {
                                // Progress 99 reports that filing stopped with at least one long
                                // timeout; the batch status stays as stored.
                                worker.ReportProgress(99);
                                return;
                            }
                        }

                        _increasedTimeOutIteration = true;
                    }
                }
                catch (Exception exception)
                {
                    // A failure here ends the batch with an error, so MigrateBatch does not loop
                    // again at once; a later start resumes it from the stored records.
                    Logger.Log(exception);
                    _allFilingCompleted = true;
                    worker.ReportProgress(0);
                    return;
                }
            }
        }

        /// <summary>
        /// Records a failure and returns the new attempt count. A StatusInfo that looks like a JSON
        /// object is parsed, and its count carries over only if the stored error equals this one;
        /// otherwise the count restarts at 1. For example, {"attempts":2,"error":"Timeout"} with
        /// Timeout gives 3, but with BadGateway gives 1. Any other StatusInfo, such as a filename
        /// left by a success, also restarts at 1. The record is then marked Failed and saved.
        /// </summary>
        private int UpdateMigrationError(Migration migration, string error)
        {
            int failedAttemptCount = 1;
            if (migration.StatusInfo.StartsWith("{") && migration.StatusInfo.EndsWith("}"))
            {
                JObject JSON = JObject.Parse(migration.StatusInfo);
                if (JSON["error"].ToString() == error)
                {
                    failedAttemptCount = failedAttemptCount + int.Parse(JSON["attempts"].ToString());
                }
                JSON = new JObject();
                JSON.Add("attempts", failedAttemptCount);
                JSON.Add("error", error);
                migration.StatusInfo = JSON.ToString(Formatting.None);
            }
            else
            {
                JObject JSON = new JObject();
                JSON.Add("attempts", failedAttemptCount);
                JSON.Add("error", error);
                migration.StatusInfo = JSON.ToString(Formatting.None);
            }
            migration.Status = MigrationStatus.Failed;
            _migrationStore.UpdateMigration(migration);
            return failedAttemptCount;
        }

        /// <summary>
        /// Walks the public folder named by folderId in ExportInfo, then turns every message id
        /// found into a New migration record, stores them and sets them on the batch. With
        /// RetainHierarchy each record's Info holds the folder path that the filing pass appends to
        /// the import folder; otherwise Info is empty.
        /// </summary>
        public async Task EnumerateExchangePublicFolderEmails(ThreadPackage package)
        {
            ExchangeService service = package.ExchangeService;
            BackgroundWorker worker = package.Worker;
            worker.ReportProgress(1);

            JObject JSON = JObject.Parse(package.Batch.ExportInfo);

            _folderCount = 0;
            _emailCount = 0;
            // Runs synchronously; an error it does not catch passes up to the catch in
            // MigrateBatch.
            EnumerateEmailsInPublicFolder(worker, service, JSON["folderId"].Value<string>());

            _migrationList = new List<Migration>();

            if (package.Batch.ImportProtocol != ImportProtocol.SharePoint)
            {
                throw new NotSupportedException("Import protocol not supported");
            }

            SharePointImportLocation importLocation = new SharePointImportLocation(package.Batch.ImportInfo);

            foreach (EmailFolder emailFolder in _emailFolderList)
            {
                string fileMetadataJSON = "";
                if (package.Batch.RetainHierarchy)
                {
                    JObject JSONmetadata = new JObject();
                    JSONmetadata.Add("folder", emailFolder.Path);
                    fileMetadataJSON = JSONmetadata.ToString(Formatting.None);
                }
                foreach (string emailId in emailFolder.EmailIdList)
                {
                    Migration migration = new Migration(package.Batch.Id, emailId, importLocation.Description, fileMetadataJSON, DateTime.Now, MigrationStatus.New, "");
                    _migrationList.Add(migration);
                }
            }
            package.Batch.MigrationList = _migrationList;
            // The records are stored before filing begins, so every later UpdateMigration call
            // refers to an existing record.
            _migrationStore.CreateMigrationList(_migrationList);
            // Progress 2 carries the total number of records created.
            worker.ReportProgress(2, new ProgressUserState { EmailsTotalCount = _migrationList.Count } );
        }

        /// <summary>
        /// Works like the public-folder variant, but the source is a list of selected
        /// shared-mailbox folders read over Graph, and the walk is awaited.
        /// </summary>
        public async Task EnumerateExchangeSharedMailboxEmails(ThreadPackage package)
        {
            BackgroundWorker worker = package.Worker;
            GraphServiceClient graphServiceClient = package.GraphClient;
            worker.ReportProgress(1);

            SharedMailboxExportLocation exportLocation = SharedMailboxExportLocation.FromJson(package.Batch.ExportInfo);

            _folderCount = 0;
            _emailCount = 0;
            await EnumerateEmailsInSharedMailboxFolder(worker, graphServiceClient, exportLocation.MailboxFolders, exportLocation.MailboxSmtp);

            _migrationList = new List<Migration>();

            if (package.Batch.ImportProtocol != ImportProtocol.SharePoint)
            {
                throw new NotSupportedException("Import protocol not supported");
            }

            SharePointImportLocation importLocation = new SharePointImportLocation(package.Batch.ImportInfo);

            foreach (EmailFolder emailFolder in _emailFolderList)
            {
                string fileMetadataJSON = "";
                if (package.Batch.RetainHierarchy)
                {
                    JObject JSONmetadata = new JObject();
                    JSONmetadata.Add("folder", emailFolder.Path);
                    fileMetadataJSON = JSONmetadata.ToString(Formatting.None);
                }
                foreach (string emailId in emailFolder.EmailIdList)
                {
                    Migration migration = new Migration(package.Batch.Id, emailId, importLocation.Description, fileMetadataJSON, DateTime.Now, MigrationStatus.New, "");
                    _migrationList.Add(migration);
                }
            }
            package.Batch.MigrationList = _migrationList;
            _migrationStore.CreateMigrationList(_migrationList);
            worker.ReportProgress(2, new ProgressUserState { EmailsTotalCount = _migrationList.Count });
        }

        /// <summary>
        /// Starts one walk per selected folder. A folder that cannot be fetched is logged and
        /// skipped, and the remaining folders are still walked.
        /// </summary>
        private async Task EnumerateEmailsInSharedMailboxFolder(BackgroundWorker worker, GraphServiceClient graphServiceClient, List<MailboxFolder> selectedMailboxFolders, string mailboxSmtpAddress)
        {
            foreach (MailboxFolder mailboxFolder in selectedMailboxFolders)
            {
                MailFolder graphMailFolder = null;
                try
                {
                    graphMailFolder = await graphServiceClient.Users[mailboxSmtpAddress].MailFolders[mailboxFolder.Id].GetAsync(r => r.QueryParameters.Select = _mailFolderSelectExpression);
                }
                catch (Exception exception)
                {
                    Logger.Log(exception);
                }
                if (graphMailFolder != null)
                {
                    // An empty path makes the walk use the folder's own sanitised display name as
                    // the root of its paths.
                    await EnumerateEmailsInSharedMailboxFolder(worker, graphServiceClient, graphMailFolder, "", mailboxSmtpAddress);
                }
                graphMailFolder = null;
            }
        }

        /// <summary>
        /// Collects this folder's message ids page by page, adds the folder to _emailFolderList,
        /// then recurses into each child with the child's name appended to the path. Errors here
        /// are not caught, so they pass up through the recursion to MigrateBatch.
        /// </summary>
        private async Task EnumerateEmailsInSharedMailboxFolder(BackgroundWorker worker, GraphServiceClient graphServiceClient, MailFolder mailFolder, string path, string mailboxSmtpAddress)
        {
            EmailFolder emailFolder = new EmailFolder(string.IsNullOrEmpty(path) ? SanitiseStringForSharePoint(mailFolder.DisplayName) : path);
            _folderCount++;
            MessageCollectionResponse messageCollection = await graphServiceClient.Users[mailboxSmtpAddress].MailFolders[mailFolder.Id].Messages.GetAsync(r => r.QueryParameters.Select = _messageSelectExpression);
            emailFolder.EmailIdList.AddRange(messageCollection.Value.Select<Message, string>(email => email.Id).ToList());
            _emailCount = _emailCount + messageCollection.Value.Count;
            worker.ReportProgress(3, new ProgressUserState
            {
                FoundFolders = _folderCount,
                FoundEmails = _emailCount
            });
            // Follows the next link until it is null, so every page of message ids is collected.
            while (messageCollection.OdataNextLink != null)
            {
                messageCollection = await graphServiceClient.Users[mailboxSmtpAddress].MailFolders[mailFolder.Id].Messages.WithUrl(messageCollection.OdataNextLink).GetAsync();
                emailFolder.EmailIdList.AddRange(messageCollection.Value.Select<Message, string>(email => email.Id).ToList());
                _emailCount = _emailCount + messageCollection.Value.Count;
                worker.ReportProgress(3, new ProgressUserState
                {
                    FoundFolders = _folderCount,
                    FoundEmails = _emailCount
                });
            }
            _emailFolderList.Add(emailFolder);

            // Every page of child folders is followed, as with the messages above.
            MailFolderCollectionResponse childFolders = await graphServiceClient.Users[mailboxSmtpAddress].MailFolders[mailFolder.Id].ChildFolders.GetAsync(r => r.QueryParameters.Select = _mailFolderSelectExpression);
            while (childFolders != null)
            {
                foreach (var childFolder in childFolders.Value)
                {
                    await EnumerateEmailsInSharedMailboxFolder(worker, graphServiceClient, childFolder, emailFolder.Path + "/" + SanitiseStringForSharePoint(childFolder.DisplayName), mailboxSmtpAddress);
                }
                // The next page of children is requested only after every child on the current
                // page has been walked in full.
                childFolders = childFolders.OdataNextLink == null ? null : await graphServiceClient.Users[mailboxSmtpAddress].MailFolders[mailFolder.Id].ChildFolders.WithUrl(childFolders.OdataNextLink).GetAsync();
            }
        }

        /// <summary>
        /// Binds the starting folder by id and walks it with an empty path; a Bind failure is not
        /// caught here.
        /// </summary>
        private void EnumerateEmailsInPublicFolder(BackgroundWorker worker, ExchangeService service, string folderId)
        {
            FolderId publicFolders = new FolderId(folderId);
            Folder root = Folder.Bind(service, publicFolders);

            if (root != null)
            {
                EnumerateEmailsInPublicFolder(worker, service, root, "");
            }
        }

        /// <summary>
        /// Removes the characters " * : &lt; &gt; ? / \ | and trims the result. For example, "Q1:
        /// Reports?" becomes "Q1 Reports", and a name left blank, such as "???", becomes "Unknown".
        /// Removing / also stops a single name from adding an extra level to the path.
        /// </summary>
        private string SanitiseStringForSharePoint(string input)
        {
            string sanitisedString = input.Replace("\"", string.Empty).Replace("*", string.Empty).Replace(":", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty).Replace("?", string.Empty).Replace("/", string.Empty).Replace(@"\", string.Empty).Replace("|", string.Empty).Trim();
            return !string.IsNullOrWhiteSpace(sanitisedString) ? sanitisedString : "Unknown";
        }

        /// <summary>
        /// Lists one public folder and then its subfolders. Credentials are refreshed on entry to
        /// every folder. Each EWS call that raises ServerBusyException waits the server's back-off
        /// plus 10 seconds, refreshes the token and retries once; a failure of that retry is not
        /// caught and ends the enumeration.
        /// </summary>
        private void EnumerateEmailsInPublicFolder(BackgroundWorker worker, ExchangeService service, Folder folder, string path)
        {
            ReAuthenticate(service);
            EmailFolder emailFolder = new EmailFolder(string.IsNullOrEmpty(path) ? SanitiseStringForSharePoint(folder.DisplayName) : path);
            _folderCount++;
            // Pages of up to 1000 items starting at offset 0; NextPageOffset gives the start of
            // each later page.
            ItemView itemView = new ItemView(1000, 0);
            itemView.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
            FindItemsResults<Item> results = null;
            try
            {
                results = service.FindItems(folder.Id, itemView);
            }
            catch (ServerBusyException serverBusyException)
            {
                // For example, a back-off of 5000 ms gives a wait of 15 seconds.
                Logger.Log("(A) EWS Throttling. Waiting " + TimeSpan.FromMilliseconds(serverBusyException.BackOffMilliseconds + 10000).TotalSeconds.ToString() + " seconds.");
                Thread.Sleep(serverBusyException.BackOffMilliseconds + 10000);
                ReAuthenticate(service);
                results = service.FindItems(folder.Id, itemView);
            }
            catch (Exception exception)
            {
                // A folder whose items cannot be listed is logged and skipped with its
                // subfolders; the enumeration goes on with the others.
                Logger.Log(exception);
                return;
            }
            
            // Only each item's Id is kept; its string form is what the filing request later
            // carries.
            emailFolder.EmailIdList.AddRange(results.Items.Select(email => email.Id.ToString()).ToList());
            _emailCount = _emailCount + results.Items.Count();
            worker.ReportProgress(3, new ProgressUserState
            {
                FoundFolders = _folderCount,
                FoundEmails = _emailCount
            });
            while (results.MoreAvailable)
            {
                itemView = new ItemView(1000, (int)results.NextPageOffset);
                try
                {
                    results = service.FindItems(folder.Id, itemView);
                }
                catch (ServerBusyException serverBusyException)
                {
                    Logger.Log("(B) EWS Throttling. Waiting " + TimeSpan.FromMilliseconds(serverBusyException.BackOffMilliseconds + 10000).TotalSeconds.ToString() + " seconds.");
                    Thread.Sleep(serverBusyException.BackOffMilliseconds + 10000);
                    ReAuthenticate(service);
                    results = service.FindItems(folder.Id, itemView);
                }
                catch (Exception exception)
                {
                    // A later page that cannot be listed ends the folder's listing; the pages
                    // already found are kept and its subfolders are still listed.
                    Logger.Log(exception);
                    break;
                }
                
                emailFolder.EmailIdList.AddRange(results.Items.Select(email => email.Id.ToString()).ToList());
                _emailCount = _emailCount + results.Items.Count();
                worker.ReportProgress(3, new ProgressUserState
                {
                    FoundFolders = _folderCount,
                    FoundEmails = _emailCount
                });
            }
            // The folder is added after its items are listed and before its subfolders, so parents
            // always precede their children in the list.
            _emailFolderList.Add(emailFolder);
            FindFoldersResults folderResults = null;
            try
            {
                folderResults = service.FindFolders(folder.Id, _folderView);
            }
            catch (ServerBusyException serverBusyException)
            {
                Logger.Log("(C) EWS Throttling. Waiting " + TimeSpan.FromMilliseconds(serverBusyException.BackOffMilliseconds + 10000).TotalSeconds.ToString() + " seconds.");
                Thread.Sleep(serverBusyException.BackOffMilliseconds + 10000);
                ReAuthenticate(service);
                folderResults = service.FindFolders(folder.Id, _folderView);
            }
            catch (Exception exception)
            {
                // If the subfolders cannot be listed, the folder's own emails are kept and its
                // subtree is skipped.
                Logger.Log(exception);
            }
            if (folderResults != null)
            {
                foreach (Folder childFolder in folderResults)
                {
                    EnumerateEmailsInPublicFolder(worker, service, childFolder, emailFolder.Path + "/" + SanitiseStringForSharePoint(childFolder.DisplayName));
                }
            }
            
        }

        /// <summary>
        /// Puts a fresh Exchange OAuth token on the service. A missing token throws
        /// OperationCanceledException, which MigrateBatch catches and reports as failure.
        /// </summary>
        private void ReAuthenticate(ExchangeService service)
        {
            string token = AuthTokens.GetForFirstTenant("Exchange");
            if (string.IsNullOrWhiteSpace(token))
            {
                Logger.Log("Could not Re-Authenticate Exchange during pre-processing.");
                throw new OperationCanceledException("Could not Re-Authenticate Exchange during pre-processing.");
            }
            service.Credentials = new OAuthCredentials(token);
        }
    }
}
