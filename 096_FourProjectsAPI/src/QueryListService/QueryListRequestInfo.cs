// Request of the 4Projects QueryList service: a query string run in a container.
using System;

namespace FourProjectsAPI.QueryListService
{
    public class QueryListRequestInfo
    {
        public string SearchString { get; set; }

        public Guid SearchContext { get; set; }

        public bool RecursiveSearch { get; set; }

        public bool LatestRevisionOnly { get; set; }
    }
}
