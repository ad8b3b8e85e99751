using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyredor.Search.Export;
using MmSearch;

namespace ValvaRo.ElectronSearch.Core
{
    internal partial class DocumentsCommandsManager
    {
        /// <summary>
        /// Print is offered for a single document only; Outlook prints the item the protocol opens
        /// for it.
        /// </summary>
        private static void DocumentsCommand_Print_Execute(IEnumerable<DisplayDocument> documents)
        {
            var location = documents.Select(d => d.DocumentLocation).First();

            ValvaRo.Protocols.ProtocolHandlers.GetItem(location).PrintOut();
        }

        /// <summary>
        /// The selection is held by the front end, which selects every row itself; the command is
        /// listed so that its state is reported, and nothing here changes when it runs.
        /// </summary>
        private static void DocumentsCommand_SelectAll_Execute(IEnumerable<DisplayDocument> documents)
        {
        }

        /// <summary>
        /// Writes the selected documents, or every result when nothing is selected, to a CSV file
        /// at the path given: a header row of the index's fields, then one row per document. When
        /// no path is given, the file goes to the Downloads folder under the user's profile.
        /// </summary>
        private void DocumentsCommand_ExportResults_Execute(IEnumerable<DisplayDocument> documents, string parameter)
        {
            var exported = documents.Any() ? documents : cachedResults.DocumentsAll;
            string path = string.IsNullOrEmpty(parameter)
                ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + $@"\Downloads\MM_SearchExport_{DateTime.Now:yyyyMMdd}_{DateTime.Now:HHmmss}.csv"
                : parameter;

            using (var writer = new StreamWriter(path, false, new UTF8Encoding()))
            {
                bool first = true;
                foreach (var document in exported)
                {
                    var exporter = new CsvExporter(index, document.Source, CompatibilityType.V2);
                    if (first)
                    {
                        writer.WriteLine(exporter.GenerateHeader());
                        first = false;
                    }
                    writer.WriteLine(exporter.Generate());
                }
            }
        }
    }
}
