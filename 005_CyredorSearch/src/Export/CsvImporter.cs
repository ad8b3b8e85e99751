using Cyredor.Search;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Cyredor.Search.Export
{
    /// <summary>
    /// Imports an index previously created with an instance of the <see cref="CsvExporter"/>
    /// class.
    /// </summary>
    /// <remarks>
    /// It is not advised to create an instance of <b>CsvImporter</b>, unless explicitly
    /// required.<para/>
    /// Use the <see cref="CsvImporter.Import(string, Index, CompatibilityType)"/> method to generate a
    /// copy of a <see cref="Metadata"/> instance serialized to the specified file.
    /// </remarks>
    public class CsvImporter : Basis
    {
        /// <summary>
        /// Imports an instance of a <see cref="Metadata"/> class out of the specified
        /// export file, basing upon the given index data used to memorise the most
        /// relevant information/fields in a serialized format.
        /// </summary>
        /// <remarks>
        /// The serialized index will be read into a common in-memory
        /// <see cref="Metadata"/> instance.<para/>
        /// Only a copy of the content is to be returned, ownership of index disposal
        /// is not transferred.
        /// </remarks>
        /// <param name="fileName">
        /// A valid full path to a file containing an export to be imported read.<para/>
        /// String value cannot be <c>null</c> or empty.
        /// </param>
        /// <param name="indexData">
        /// The index data instance used to share access to general index configuration.<para/>
        /// Cannot be <c>null</c>.
        /// </param>
        /// <param name="compatibility">The compatibility mode the export was written in.</param>
        /// <returns>
        /// The serialized data instance imported from the specified file.
        /// </returns>
        public static Metadata Import(string fileName, Index indexData, CompatibilityType compatibility)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            if (indexData == null)
            {
                throw new ArgumentNullException("indexData");
            }
            return new CsvImporter(fileName, indexData, compatibility).Generate();
        }

        private string m_fileName;

        /// <summary>
        /// Initialises a new instance of the <see cref="CsvImporter"/> class.
        /// </summary>
        /// <param name="fileName">
        /// A valid full path to a file containing an export to be imported read.<para/>
        /// String value cannot be <c>null</c> or empty.
        /// </param>
        /// <param name="indexData">
        /// The index data instance used to share access to general index configuration.<para/>
        /// Cannot be <c>null</c>.
        /// </param>
        /// <param name="compatibility">The compatibility mode the export was written in.</param>
        public CsvImporter(string fileName, Index indexData, CompatibilityType compatibility) :
            base(indexData, compatibility)
        {
            m_fileName = fileName;

            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // The argument check follows the assignment, so a bad name still throws before the
            // instance is used.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Generates a copy of a <see cref="Metadata"/> instance out of the specified export file.
        /// </summary>
        /// <returns>
        /// The serialized data instance imported from the specified file.
        /// </returns>
        public Metadata Generate()
        {
            StreamReader input = null;

            // If the file doesn't exist, then an exception is 
            // thrown anyway, so there is no need to grab preventively.
            using (StreamReader reader = new StreamReader(m_fileName))
            {
                input = reader;

                // The first record is the header; its cell names are the field names looked up for
                // every later record.
                List<String> columns = new List<String>(ReadCsvRecord(input));
                Metadata metadata = new Metadata(IndexData);
                // Every line after the header is read as its own record, so an export holding
                // several rows imports all of them into one Metadata, later values overwriting
                // earlier ones for the same field.
                while (!input.EndOfStream)
                {
                    List<String> record = new List<String>(ReadCsvRecord(input));

                    // Records whose cell count differs from the header are skipped silently, so a
                    // truncated or malformed line loses that row only.
                    if (record.Count != columns.Count)
                    {
                        continue;
                    }

                    int index = 0;
                    // Columns are matched by position, so the header order written by the exporter
                    // must be kept.
                    for (index = 0; index < columns.Count; ++index)
                    {
                        String value = record[index];
                        // Empty cells are left unset rather than parsed, since an empty string
                        // would fail every numeric, date and Base64 parse below.
                        if (value.Length > 0)
                        {
                            Update(metadata, columns[index], value);
                        }
                    }
                }

                GC.KeepAlive(this);
                return metadata;
            }
        }

        /// <summary>
        /// Reads a CSV record from a text reader.
        /// </summary>
        /// <remarks>
        /// The reader is left in a position pointing to the line
        /// immediately following the one read.
        /// </remarks>
        /// <param name="reader">
        /// The text stream to be read.
        /// </param>
        /// <returns>
        /// A sequence of records extracted from the line of text read.
        /// Note that this may potentially yeld to multiple CSV lines
        /// (enclosed cell values).
        /// </returns>
        private static IEnumerable<String> ReadCsvRecord(StreamReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The cell still in the builder when a record ends is never added, so a row written as
            // "a","b" yields only "a"; the exporter's trailing comma after every cell is what
            // makes the last value reach the list.
            List<String> result = new List<String>();

            StringBuilder cell = new StringBuilder();
            Boolean enclosure = false;
            int input;

            while ((input = reader.Read()) != -1)
            {
                Char current = (Char) input;

                switch (current)
                {
                    // A quote opens or closes an enclosure and is itself dropped; inside an
                    // enclosure a doubled quote stands for one literal quote.
                    case '\"':
                    {
                        char? peek;
                        if (enclosure)
                        {
                            // Peek returns -1 at end of stream, which casts to a character that is
                            // never a quote, so a closing quote at the very end still ends the
                            // enclosure.
                            peek = (Char)reader.Peek();
                            if (peek == '\"')
                            {
                                reader.Read();
                                // This break leaves the switch and falls to the append below, so
                                // exactly one quote character is kept for the doubled pair.
                                break;
                            }

                            enclosure = false;
                        }
                        else
                        {
                            enclosure = true;
                        }

                        continue;
                    }
                    // A newline ends the record only outside an enclosure; quoted cells may span
                    // several physical lines.
                    case '\n':
                    {
                        if (!enclosure)
                        {
                            return result;
                        }
                        break;
                    }
                    // A comma inside an enclosure is kept as cell text instead of splitting the
                    // cell.
                    case ',':
                    {
                        if (!enclosure)
                        {
                            result.Add(cell.ToString());
                            cell.Length = 0;
                            continue;
                        }

                        break;
                    }
                }

                // Carriage returns are not treated specially, so on CRLF files they are appended
                // to the current cell text.
                cell.Append(current);
            }

            // End of stream also ends the record, returning whatever cells were completed so far.
            return result;
        }

        /// <summary>
        /// Updates a serialized document to contain a specific field, with the given (marshalled) value.
        /// </summary>
        /// <remarks>
        /// In this case, the marshalling consists of converting a culture-neutral string into a concrete
        /// data type, like a <see cref="DateTime"/> instance, or a <see cref="float"/> value.
        /// </remarks>
        /// <param name="document">
        /// A serialized document.
        /// </param>
        /// <param name="field">
        /// The original field name, as in the configured index.
        /// </param>
        /// <param name="value">
        /// A string serialized version of a value according to the given field type.
        /// </param>
        private void Update(Metadata document, string field, string value)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (String.IsNullOrEmpty(field))
            {
                throw new ArgumentNullException("field");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Columns in the file must name fields in the current index configuration, otherwise
            // the import stops with an exception.
            FieldConfiguration configuration = FieldConfigurations[field];
            if (configuration == null)
            {
                throw new ArgumentOutOfRangeException("field", field, "Unknown index field");
            }

            switch (configuration.MarshalAs)
            {
                case FieldType.Double:
                {
                    // Numbers are parsed with invariant rules to mirror the exporter, so "1.5"
                    // reads as one and a half on any machine culture.
                    double binary = Double.Parse(value, NumberFormatInfo.InvariantInfo);
                    document[field] = binary;
                    break;
                }
                case FieldType.Single:
                {
                    float binary = Single.Parse(value, NumberFormatInfo.InvariantInfo);
                    document[field] = binary;
                    break;
                }
                case FieldType.Int:
                {
                    int binary = Int32.Parse(value, NumberFormatInfo.InvariantInfo);
                    document[field] = binary;
                    break;
                }
                case FieldType.Long:
                {
                    long binary = Int64.Parse(value, NumberFormatInfo.InvariantInfo);
                    document[field] = binary;
                    break;
                }
                case FieldType.DateTime:
                {
                    // The date must match the compatibility date format exactly; the exporter
                    // writes with the same format, keeping the two in step. The exporter writes
                    // UTC only, so the value is read back as UTC, which Metadata requires.
                    DateTime binary = DateTime.ParseExact(value, this.CompatibleDateFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                    document[field] = binary;
                    break;
                }
                case FieldType.Text:
                {
                    document[field] = value;
                    break;
                }
                case FieldType.Binary:
                {
                    // Binary fields travel as Base64 text, which never contains commas or quotes.
                    byte[] binary = Convert.FromBase64String(value);
                    document[field] = binary;
                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException("field", field, "Unknown field marshal data type");
                }
            }

            GC.KeepAlive(this);
        }
    }
}
