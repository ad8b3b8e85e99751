// 4Projects QueryList operations: run a query, list the folders under a container, and read the rows.
using System;
using System.Collections.Generic;
using System.Linq;
using FourProjectsAPI.QueryListService;
using Newtonsoft.Json;

namespace FourProjectsAPI
{
    public static class SdkQueryList
    {
        public static SdkResult Search(QueryListRequestInfo request, string token)
        {
            return new SdkResult { Success = true, ResultObject = ServiceClient.Call<QueryListResponseInfo>("QueryList/Search", request, token) };
        }

        public static SdkResult RetrieveTree(Guid contextId, string token)
        {
            return new SdkResult { Success = true, ResultObject = ServiceClient.Call<QueryListResponseInfo>("QueryList/RetrieveTree", new { ContextID = contextId }, token) };
        }

        public static List<Dictionary<string, string>> ResponseToDictionary(QueryListResponseInfo response)
        {
            return response.Rows.Select(row => row.ToDictionary(cell => cell.Name, cell => cell.Value)).ToList();
        }

        public static string ResponseToJSON(QueryListResponseInfo response)
        {
            return JsonConvert.SerializeObject(response.Rows);
        }
    }
}
