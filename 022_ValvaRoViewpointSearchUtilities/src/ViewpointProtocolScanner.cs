/*
 * Scans the remote store for e-mail documents and reports each one to the base scanner as a
 * ScannedLocation. ScanProtocolFolder lists every .msg or .eml item of a folder through
 * ViewpointManager and passes each to ScanFile. ScanFile joins the root and item path, builds a
 * Location and raises OnItemScan. RescanPath rebuilds a single item from the document id and path
 * held in its query string. Service faults are logged and rethrown; a fault with detail number
 * 4004 also resets stored authentication first.
 */
using Cyredor.Search;
using System;
using System.Timers;
using ValvaRo.Search;
using Pellenex.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using FourProjectsAPI.STSService;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public class ViewpointProtocolScanner : AbstractScanner, IDisposable
    {
        private readonly Timer rescanTimer = new Timer();
        private bool disposed;

        /// <summary>
        /// Passes "Viewpoint" and a backslash to the base, the same protocol and separator that
        /// CreateLocation uses.
        /// </summary>
        public ViewpointProtocolScanner()
            : base("Viewpoint", "\\")
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls harmless; with disposing false nothing is
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    if (rescanTimer != null)
                        rescanTimer.Dispose();

                    disposed = true;
                }
            }
        }

        protected override void ScanProtocolFolder(string folder)
        {
            string containerGuid = string.Empty;
            string token = string.Empty;

            try
            {
                ViewpointLogger.Instance.Log("Scan folder starts", folder, ReportLevelType.Info);
                // A fixed early date makes every scan request all documents modified since then,
                // so each scan is a full listing.
                var lastScanTime = new DateTime(1950, 1, 1);
                // A new adapter is bound to this folder, because GetAllEmails reads the folder
                // given to the adapter's constructor.
                IViewpointManager viewPointAdapter = new ViewpointManager(new ViewpointAdapter(folder));
                var emails = viewPointAdapter.GetAllEmails(lastScanTime);

                foreach (var item in emails)
                {
                    // The folder becomes Root, so ScanFile prefixes each item's full path with it,
                    // and the document id is passed on to the ScannedLocation.
                    var fileinfo = new FindInfo(folder, item.ViewPointItemFullPath, item.LastModifiedTime, item.ItemSize, item.ScannedDocumentId);                                            
                    ScanFile(fileinfo);
                }
            }
            catch (FaultException<FaultInfo> soapEx)
            {
                // This catch must stay before the FaultException catch, because
                // FaultException<FaultInfo> derives from it. The fault is rethrown unchanged.
                ViewpointLogger.Instance.Log("ViewPoint service fault occured", soapEx, ReportLevelType.Error);
                if (soapEx.Detail.Number == 4004)
                {
                    ViewpointLogger.Instance.Log("About to reset authentication", soapEx, ReportLevelType.Info);
                    // Resolves to the UserProfile in this namespace, which resets the stored
                    // "ViewPoint" credentials.
                    UserProfile.ResetAuthentication();
                }
                throw;
            }
            catch (FaultException ex)
            {
                // The fault's detail contents become the logged text.
                var errMsg = ex.CreateMessageFault().GetReaderAtDetailContents().Value;
                ViewpointLogger.Instance.Log("FaultException occured in scanprotocolfolder method:", errMsg, ReportLevelType.Error);
                throw ex;
            }
            catch (Exception ex)
            {
                ViewpointLogger.Instance.Log("Exception occured in scanprotocolfolder method:", ex, ReportLevelType.Error);
                throw ex;
            }
        }

        public override void RescanPath(PathInformation path)
        {
            var containerGuid = string.Empty;

            if (path.IsItem)
            {
                WriteDiagnosticMessage("Path is an item and the path is" + path + "Normalised path : " + path.NormalisedPath);

                // The path is lowercased, then split at '?'. e.g.
                // "viewpoint:ent\docs?docid=G&path=a.msg" gives folder ":ent\docs", a lowercased
                // id "g" and path "a.msg". The two parameters are taken by position, not by name.
                // The Replace removes "viewpoint" anywhere in the folder part, and a path with no
                // '?' or '=' throws an index error.
                var normalisedPath = path.NormalisedPath.ToLower().Split('?');
                var searchFolderPath = normalisedPath[0].Replace("viewpoint", string.Empty);
                var queryText = normalisedPath[1].Split('&');
                var documentId = queryText[0].Split('=')[1];
                var fullPath = queryText[1].Split('=')[1];

                WriteDiagnosticMessage("docid" + documentId);
                // The item is rescanned with the current UTC time and size 0; new Guid throws if
                // the id is not a GUID.
                var findinfo = new FindInfo(searchFolderPath, fullPath, DateTime.UtcNow, 0, new Guid(documentId));
                ScanFile(findinfo);                
            }
        }

        public void WriteDiagnosticMessage(string message)
        {
            ViewpointLogger.Instance.Log(message, string.Empty, ReportLevelType.Info);
        }

        private void ScanFile(FindInfo file)
        {
            var path = file.FullName;            
            var lastWriteTime = file.LastWriteTimeUtc;
            var size = file.Length;
            var documentId = file.DocumentId;

            // Joins Root, the base FolderSeparator and the item path, in that order.
            var fullPath = file.Root + FolderSeparator + path;
            var location = CreateLocation(fullPath);
            var scannedLocation = CreateScannedLocation(location, lastWriteTime, size, documentId);
            OnItemScan(scannedLocation);
        }

        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime,
            long size, Guid documentId)
        {
            // ScanFile uses this overload; the other overloads build scanned locations without a
            // document id.
            return new ScannedLocation(location, lastWriteTime, size, documentId);
        }

        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size)
        {
            return new ScannedLocation(location, lastWriteTime, size);
        }

        protected virtual ScannedLocation CreateScannedLocation(Location location)
        {
            // Without explicit values, the time and size come from FileFinder.BuildInformation for
            // the location path.
            var info = FileFinder.BuildInformation(location.Path);
            return CreateScannedLocation(location, info.LastWriteTimeUtc, info.Length);
        }

        protected virtual ScannedLocation CreateScannedLocation(string path)
        {
            var loc = CreateLocation(path);
            return CreateScannedLocation(loc);
        }

        protected override Location CreateLocation(string path)
        {
            // Every location gets the "Viewpoint" protocol and a backslash separator, matching the
            // constructor's arguments.
            return new ValvaRo.Search.Location("Viewpoint", path, "\\");
        }

        protected override void OnEndScanningFolder(Location folder)
        {
            base.OnEndScanningFolder(folder);
        }
    }
}
