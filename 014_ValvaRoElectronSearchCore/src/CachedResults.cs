/*
 * Holds the latest document and location results, each with a handle string that later requests
 * are checked against. Resetting a handle stores a new GUID string, and validation throws
 * InvalidOperationException when a request's Handle differs from the stored one. It also carries
 * the refresh flag raised when queued tasks complete.
 */
using System;
using Cyredor.Search;
using MmSearch;
using System.Collections.Generic;
using ValvaRo.ElectronSearch.Core.Models;

namespace ValvaRo.ElectronSearch.Core
{
    public class CachedResults
    {

        public List<DisplayDocument> DocumentsAll { get; set; }

        public List<DisplayDocument> DocumentsTop { get; set; }

        public String DocumentsHandle { get; set; }


        public List<Location> LocationsAll { get; set; }

        public String LocationsHandle { get; set; }


        public QueryRunner QueryRunner { get; set; }

        internal void ValidateDocumentsHandle(HandleRequest request)
        {
            this.ValidateHandles(request.Handle, this.DocumentsHandle);
        }

        internal void ResetDocumentsHandle()
        {
            this.DocumentsHandle = this.CreateNewHandle();
        }

        internal void ValidateLocationsHandle(HandleRequest request)
        {
            this.ValidateHandles(request.Handle, this.LocationsHandle);
        }

        internal void ResetLocationsHandle()
        {
            this.LocationsHandle = this.CreateNewHandle();
        }

        private void ValidateHandles(
            string first,
            string second)
        {
            // Plain ordinal equality: before the first reset the stored handle is null, so only a
            // request whose Handle is also null passes.
            if (first != second)
            {
                throw new InvalidOperationException("Handle validation failed");
            }
        }

        private string CreateNewHandle()
        {
            return Guid.NewGuid().ToString();
        }

        public List<Int32> RequiresRefreshTaskCount { get; set; }

        public Boolean RequiresRefresh { get; set; }
    }
}
