using System;
using Cyredor.Search;
using Cyredor.Search.Export;
using Common.Utilities;
using Pellenex.ValvaRo.Locations;

namespace MmSearch
{
    /// <summary>
    /// Export Csv file for search result
    /// </summary>
    class CsvExporter : Cyredor.Search.Export.CsvExporter
    {
        private readonly SearchLocationManager locationManager;
        private readonly FilerCacheLookup<Location> lookup;

        /// <summary>
        /// Creates CsvExporter to export Csv data from search result
        /// </summary>
        /// <param name="lookup">Lookup for getting file local path for cached data.</param>
        /// <param name="locationManager">Manager for collating filing location information.</param>
        /// <param name="indexData">Index data for export.</param>
        /// <param name="document">Metadata to associate with the index data.</param>
        public CsvExporter(FilerCacheLookup<Location> lookup, SearchLocationManager locationManager, Index indexData,
                           Metadata document)
            : base(indexData, document, CompatibilityType.V2)
        {
            this.lookup = lookup;
            this.locationManager = locationManager;
        }

        /// <summary>
        /// Override Cyredor CsvExport.Generate along with result metadata in its index data.
        /// </summary>
        /// <param name="field">Metadata field need to export.</param>
        /// <returns>Data for each field.</returns>
        public override string Generate(string field)
        {
            // Null and empty names both throw ArgumentNullException, even though an empty string
            // is not null.
            if (String.IsNullOrEmpty(field))
            {
                throw new ArgumentNullException("field");
            }

            String result = null;
            switch (field)
            {
                case "Protocol": result = GenerateContent(Document.Protocol); break;
                case "Folder": result = GenerateContent(Document.FolderName); break;
                case "FileName": result = GenerateContent(Document.ItemName); break;
                // GetFilingLocation must return a non-null location for the current document, or
                // reading Description throws.
                case "FilingLocation": result = GenerateContent(locationManager.GetFilingLocation(Document).Description); break;
                case "Score": result = GenerateContent(Document.Score); break;
                // Written as the text "True" or "False" from bool.ToString. It reflects the cache
                // lookup's state as of its last Reload.
                case "Cached": result = GenerateContent(lookup.HasCachedPath(Document.DocumentLocation).ToString()); break;
                // Both appointment fields share the DateTime.MinValue check below.
                case "AppointmentStartTime":
                case "AppointmentEndTime": result = GenerateDateTimeContent(field); break;

                // Any field name not listed here is formatted by the base exporter.
                default: result = base.Generate(field); break;
            }

            return result;
        }

        private string GenerateDateTimeContent(String field)
        {
            String result = String.Empty;
            // DateTime.MinValue marks an item with no appointment, so the cell is left empty
            // instead of holding the base exporter's formatting of year 1. The cast throws if the
            // field does not hold a DateTime.
            if ((DateTime)Document[field] != DateTime.MinValue)
            {
                result = base.Generate(field);
            }
            return result;
        }
    }
}
