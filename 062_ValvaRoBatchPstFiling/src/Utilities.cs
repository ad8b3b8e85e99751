/*
 * Helpers for reading batch filing input: splitting a filing target into a protocol name and the
 * path after it, parsing one CSV line with quoted fields, spotting header rows and existing rooted
 * paths, and turning a comma-separated string into trimmed entries. The methods are independent
 * and keep no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FilingProtocolTypes = Pellenex.ValvaRo.Workflow.ProtocolTypes;

namespace ValvaRo.BatchPstFiling
{
    public class Utilities
    {
        public static (string, string) SetProtocolAndFolderPath(string folderPath)
        {
            string selectedFilingProtocol = string.Empty;
            string relativeFolderPath = folderPath;

            // The placeholder text counts as no input and gives two empty strings.
            if(folderPath.Equals("Enter path"))
            {
                return (string.Empty, string.Empty);
            }

            // The first enum member whose name prefixes the path, ignoring case, wins; for
            // "File:C:\docs" that is File unless an earlier member name also prefixes it.
            foreach (var protocol in Enum.GetValues(typeof(FilingProtocolTypes)).Cast<FilingProtocolTypes>())
            {
                if (folderPath.StartsWith(protocol.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    selectedFilingProtocol = protocol.ToString();
                    break;
                }
            }

            // A bare existing directory defaults to File and keeps its path unchanged; otherwise
            // everything up to the first colon is dropped, even when no protocol matched, so
            // "File:C:\docs" yields "C:\docs".
            if (string.IsNullOrEmpty(selectedFilingProtocol) && Directory.Exists(folderPath))
            {
                selectedFilingProtocol = FilingProtocolTypes.File.ToString();
            }
            else
            {
                int protocolDelimiterIndex = folderPath.IndexOf(':');
                if (protocolDelimiterIndex != -1)
                {
                    relativeFolderPath = folderPath.Substring(protocolDelimiterIndex + 1);
                }
            }

            return (selectedFilingProtocol, relativeFolderPath);
        }

        public static string[] ParseCsvLine(string line)
        {
            List<string> values = new List<string>();
            bool inQuotes = false;
            StringBuilder sb = new StringBuilder();

            // A doubled quote inside quotes adds one literal quote, so a,"b,""c""" gives a and
            // b,"c; an empty line gives one empty value.
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (c == '"')
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        sb.Append('"'); // Double quotes inside quotes
                        i++; // Skip next quote
                    }
                    else
                    {
                        inQuotes = !inQuotes; // Toggle quote mode
                    }
                }
                else if (c == ',' && !inQuotes)
                {
                    values.Add(sb.ToString().Trim());
                    sb.Clear();
                }
                else
                {
                    sb.Append(c);
                }
            }

            values.Add(sb.ToString().Trim()); // Add last value

            return values.ToArray();
        }

        public static bool IsHeaderRow(string[] columns)
        {
            // A row is a header when no column holds a drive path, a slash or an absolute URI; an
            // empty array counts as a header.
            return !columns.Any(value =>
                value.Contains(":\\") ||
                value.Contains("/") ||
                Uri.IsWellFormedUriString(value, UriKind.Absolute));
        }

        public static bool IsPath(string value)
        {
            return Path.IsPathRooted(value) && (File.Exists(value) || Directory.Exists(value));
        }

        public static List<string> ConvertStringIntoList(string word)
        {
            // Unlike ParseCsvLine this ignores quotes, and blank entries are dropped, so " a, ,b"
            // gives a and b.
            return word.Split(',').Select(item => item.Trim()).Where(item => !string.IsNullOrEmpty(item)).ToList();
        }
    }
}
