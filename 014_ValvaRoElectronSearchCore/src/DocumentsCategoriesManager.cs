/*
 * Answers a JSON request with a JSON response listing document categories, which are read from a
 * comma-separated settings string.
 */
using ValvaRo.ElectronSearch.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Registry;

namespace ValvaRo.ElectronSearch.Core
{
    class DocumentsCategoriesManager
    {
        public string Results(string requestString)
        {
            var request = JsonConvert.DeserializeObject<DocumentsCategoriesResultsRequest>(requestString);
            var response = new DocumentsCategoriesResultsResponse(GetDocumentsCategories());
            return JsonConvert.SerializeObject(response);
        }

        public List<string> GetDocumentsCategories()
        {
            // Empty pieces are dropped but spaces are kept, so "a,,b" gives "a" and "b", while "a,
            // b" gives "a" and " b".
            return UserSettings.Categories.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
        }


    }
}
