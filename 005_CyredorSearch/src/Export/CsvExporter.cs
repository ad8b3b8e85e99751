using Cyredor.Search;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Cyredor.Search.Export
{
    /// <summary>
    /// Comma-Separated Values exporter.
    /// </summary>
    /// <remarks>
    /// Note that not all fields configured to be exported to CSV are
    /// compatible with Excel(R), e.g., binary streams (often known as encoded
    /// <see cref="FieldType.Binary"/>), as they would require quoting.
    /// </remarks>
    public class CsvExporter : Basis
    {
        private Metadata m_document;

        /// <summary>
        /// Exports a document instance into the given file, using the CSV format.
        /// </summary>
        /// <param name="fileName">
        /// The physical path of the file to be written into.
        /// </param>
        /// <param name="indexData">
        /// The index data instance used to share access to general index configuration.
        /// </param>
        /// <param name="document">
        /// The document instance to be exported.
        /// </param>
        public static void Export(string fileName, Index indexData, Metadata document, CompatibilityType compatibility)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            if (indexData == null)
            {
                throw new ArgumentNullException("indexData");
            }
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            CsvExporter exporter = new CsvExporter(indexData, document, compatibility);
            // Column names come from the index configuration, so header and row share one order.
            IEnumerable<String> exportedFieldsNames = GenerateColumnNames(indexData);

            StreamWriter output = null;
            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                output = writer;
                String headers = CsvExporter.GenerateHeader(exportedFieldsNames);
                // Header and row are written with the same quoting, each cell ending with a comma,
                // which the importer relies on to pick up the last cell.
                output.WriteLine(headers);

                // Only one record is written per file: the single document given.
                String record = exporter.Generate(exportedFieldsNames);
                output.WriteLine(record);
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CsvExporter"/> class.
        /// </summary>
        /// <param name="indexData">
        /// The index data instance used to share access to general index configuration.
        /// </param>
        /// <param name="document">
        /// The document instance to be exported.
        /// </param>
        public CsvExporter(Index indexData, Metadata document, CompatibilityType compatibility) : base(indexData, compatibility)
        {
            m_document = document;

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
        }

        /// <summary>
        /// Generates a value for the specified field, according to its configuration.
        /// </summary>
        /// <param name="field">
        /// The generic field name, allowing to retrieve the associated 
        /// field configuration address.
        /// </param>
        /// <param name="configuration">
        /// The field configuration associated with the field name specified.
        /// </param>
        /// <returns>
        /// A sequence of symbols identifying the value of the field requested.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Either parameter was <c>null</c>, or the <paramref name="field"/> string was empty.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The field is set to a value unsupported by CSV export.
        /// </exception>
        protected virtual string Generate(String field, FieldConfiguration configuration)
        {
            if (String.IsNullOrEmpty(field))
            {
                throw new ArgumentNullException("field");
            }
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            string result;
            switch (configuration.MarshalAs)
            {
                case FieldType.Double:
                {
                    // The stored value must already be of the configured type; a mismatch throws
                    // InvalidCastException from the unboxing cast.
                    double value = (double) m_document[field];
                    result = this.GenerateContent(value);
                    break;
                }
                case FieldType.Single:
                {
                    float value = (float) m_document[field];
                    result = this.GenerateContent(value);
                    break;
                }
                case FieldType.Int:
                {
                    int value = (int) m_document[field];
                    result = this.GenerateContent(value);
                    break;
                }
                case FieldType.Long:
                {
                    long value = (long) m_document[field];
                    result = this.GenerateContent(value);
                    break;
                }
                case FieldType.DateTime:
                {
                    DateTime value = (DateTime) m_document[field];
                    result = this.GenerateContent(value);
                    break;
                }
                case FieldType.Text:
                {
                    // A missing text value is null after the cast and is rejected by
                    // GenerateContent(string).
                    String value = (String) m_document[field];
                    result = this.GenerateContent(value);
                    break;
                }
                case FieldType.Binary:
                {
                    byte[] value = (byte[]) m_document[field];
                    result = this.GenerateContent(value);
                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException("field", field, "Unknown field marshal data type");
                }
            }

            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Generates a header containing the exported column names.
        /// </summary>
        /// <param name="fields">
        /// The sequence of field names, in the original order, to be exported.
        /// </param>
        /// <returns>
        /// A sequence of symbols of the header containing the specified field names.
        /// </returns>
        public static string GenerateHeader(IEnumerable<String> fields)
        {
            if (fields == null)
            {
                // An empty sequence yields an empty header line.
                throw new ArgumentNullException("fields");
            }

            StringBuilder header = new StringBuilder();
            foreach (String field in fields)
            {
                AppendQuotedValue(header, field);
            }

            return header.ToString();
        }

        /// <summary>
        /// Generates the column names in a sequence of symbols, also quoted when needed.
        /// </summary>
        /// <returns>
        /// A sequence of symbols of the header containing the specified field names.
        /// </returns>
        public virtual string GenerateHeader()
        {
            IEnumerable<String> columnNames = Basis.GenerateColumnNames(FieldConfigurations);

            String result = CsvExporter.GenerateHeader(columnNames);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Generates an export out of the serialized <see cref="Metadata"/> instance.
        /// </summary>
        /// <remarks>
        /// Columns are generated in the same order of the field configuration.
        /// </remarks>
        /// <returns>
        /// A sequence of symbols in the CSV format.
        /// </returns>
        public virtual string Generate()
        {
            return Generate(this.GenerateColumnNames());
        }

        /// <summary>
        /// Generates a CSV row of quoted values, based on the sequence of fields passed.
        /// </summary>
        /// <returns>
        /// The generated comma separated values.
        /// </returns>
        public virtual string Generate(IEnumerable<String> fields)
        {
            if (fields == null)
            {
                throw new ArgumentNullException("fields");
            }

            StringBuilder row = new StringBuilder();
            foreach (String field in fields)
            {
                // Each value is computed through the configuration lookup, so a field not in the
                // index throws ArgumentOutOfRangeException.
                String value = Generate(field);

                AppendQuotedValue(row, value);
            }
            String result = row.ToString();

            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Generates a value for the specified field.
        /// </summary>
        /// <param name="field">
        /// The generic field name, allowing to retrieve the associated 
        /// field configuration address.
        /// </param>
        /// <returns>
        /// A sequence of symbols identifying the value of the field requested.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="field"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="field"/> is not a configured index field.
        /// </exception>
        public virtual string Generate(String field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            FieldConfiguration configuration = FieldConfigurations[field];
            if (configuration == null)
            {
                throw new ArgumentOutOfRangeException("field", field, "Unknown index field");
            }

            GC.KeepAlive(this);
            return Generate(field, configuration);
        }

        /// <summary>
        /// Generates a CSV compatible <b>byte[]</b>, based on base 64 encoding.
        /// </summary>
        /// <param name="value">
        /// The octects array to be encoded.
        /// </param>
        /// <returns>
        /// A sequence of symbols in base 64 encoding.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is <c>null</c>.
        /// </exception>
        protected virtual string GenerateContent(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            string result = Convert.ToBase64String(value);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Generates a CSV compatible value for an <see cref="IFormattable"/> object.
        /// </summary>
        /// <param name="value">
        /// The value to be formatted.
        /// </param>
        /// <returns>
        /// A sequence of symbols in invariant format.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is <c>null</c>.
        /// </exception>
        protected virtual string GenerateContent(IFormattable value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return this.GenerateFormattedContent(null, value);
        }

        /// <summary>
        /// Generates a CSV compatible date/time.
        /// </summary>
        /// <remarks>
        /// Use the compatible date format object, in order to avoid repenetive
        /// reformatting of standard formatting strings into invariantized forms.
        /// </remarks>
        /// <param name="value">
        /// An instance of <see cref="DateTime"/> to be exported, using the UTC
        /// kind strategy only.
        /// </param>
        /// <returns>
        /// A sequence of symbols formatting the given date/time instance.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="value"/> was not expressing an UTC date/time.
        /// </exception>
        protected virtual string GenerateContent(DateTime value)
        {
            // Only UTC values are accepted so that the text carries no zone ambiguity when read
            // back.
            if (value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentOutOfRangeException("value", "Non-UTC date/time passed");
            }

            GC.KeepAlive(this);
            return this.GenerateFormattedContent(this.CompatibleDateFormat, value);
        }

        /// <summary>
        /// Generates a CSV compatible string value.
        /// </summary>
        /// <remarks>
        /// Double quotes are escaped by adding an additional one for each of
        /// them.<para/>
        /// In Excel compatibility mode, quotes are removed and newlines are
        /// replaced by commas.
        /// </remarks>
        /// <param name="value">
        /// The string value to be generated.
        /// </param>
        /// <returns>
        /// A sequence of symbols escaping any reserved character.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is <c>null</c>.
        /// </exception>
        protected virtual string GenerateContent(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            string result;
            // Outside Excel mode a quote is doubled, e.g. a"b becomes a""b, which the importer
            // reads back as a"b.
            if (Compatibility != CompatibilityType.Excel)
            {
                result = value.Replace("\"", "\"\"");
            }
            else
            {
                // In Excel mode quotes are dropped and newlines become commas, so the value cannot
                // round-trip exactly; a line a\nb is stored as a,b.
                result = value.Replace("\"", "");
                result = result.Replace('\n', ',');
            }

            GC.KeepAlive(this);
            return result;
        }
        
        /// <summary>
        /// Generates a CSV value from the given instance using the 
        /// <see cref="CultureInfo.InvariantCulture"/> header.
        /// </summary>
        /// <param name="format">
        /// The formatting rules to be applied.<para/>
        /// May be <c>null</c> to use default rules.
        /// </param>
        /// <param name="value">
        /// The object instance to be formatted.<para/>
        /// Cannot be <c>null</c>.
        /// </param>
        /// <returns>
        /// A sequence of symbols representing the formatted 
        /// input, complying with the <see cref="CultureInfo.InvariantCulture"/> 
        /// requirements.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is <c>null</c>.
        /// </exception>
        protected virtual string GenerateFormattedContent(string format, IFormattable value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Invariant culture keeps the decimal separator a dot, so values do not break at
            // commas in cultures that use a comma for decimals.
            string result = value.ToString(format, CultureInfo.InvariantCulture);
            GC.KeepAlive(this);
            return result;
        }
        
        /// <summary>
        /// Appends a value compatible with the CSV format, that is, the value
        /// is quoted and ends with a comma character. This mean that the last
        /// cell of a given row will require trimming.
        /// </summary>
        /// <param name="row">
        /// The CSV row being built up.
        /// </param>
        /// <param name="value">
        /// The value to be quoted and appended to the row.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Either parameter was <c>null</c>.
        /// </exception>
        protected static void AppendQuotedValue(StringBuilder row, string value)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Every value is wrapped in quotes and followed by a comma, e.g. abc becomes "abc",
            // including the last cell of a row.
            row.Append('\"');
            row.Append(value);
            row.Append("\",");
        }

        /// <summary>
        /// Gets the serialized index associated with the
        /// <see cref="CsvExporter"/> instance.
        /// </summary>
        protected Metadata Document
        {
            get
            {
                return m_document;
            }
        }
    }
}
