// Response of the 4Projects QueryList service: one row of named cells per item found.
namespace FourProjectsAPI.QueryListService
{
    public class QueryListResponseInfo
    {
        public QueryListCell[][] Rows { get; set; }
    }

    public class QueryListCell
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
