/*
 * Wraps one Lucene document as a typed property bag keyed by field name. Each key's configuration
 * in the index picks, by its MarshalAs type, how a value becomes a Lucene field and how it is read
 * back. The document is loaded lazily from the IndexReader by DocumentId the first time a read or
 * write needs it. Reads pass through static per-type builder delegates and a one-entry cache of
 * the last key and value, and writes append fields through AddFieldable, which clears that cache.
 * Location and ScannedLocation are derived from the Protocol, Location, LastWriteTime and Size
 * fields and cached until Squash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using Pellenex.Diagnostics;

using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Util;

using ValvaRo.Search;

namespace Cyredor.Search {

    public class Metadata: IReporter {

        #region Constructors ...

        /// <summary>
        /// The document is already in hand here, but DocumentId must still be set for a later
        /// reload to fetch the same document.
        /// </summary>
        public Metadata(Index indexData, IndexReader indexReader, Document document) {

            m_indexReader = indexReader;
            m_document = document;
            m_indexData = indexData;
        }

        /// <summary>
        /// Leaves the document null, so the first read or write loads it from the reader with
        /// whatever DocumentId holds then; set DocumentId before touching any field.
        /// </summary>
        public Metadata(Index indexData, IndexReader indexReader) {

            m_indexReader = indexReader;
            m_indexData = indexData;
        }

        /// <summary>
        /// Starts from a new empty document for building fields. No reader is kept, so a reload
        /// after UnloadDocument or Squash has nothing to read from.
        /// </summary>
        public Metadata(Index indexData) {

            m_document = new Document();
            m_indexData = indexData;
        }

        #endregion

        #region Properties ...

        /// <summary>
        /// Reads go through the cached Get. Writes go through Set, which appends another field
        /// under the key instead of replacing it; ChangeFields replaces.
        /// </summary>
        public object this[string key] {
            get {
                return Get(key);
            }
            set {
                Set(key, value);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Exists(string key) {

            // Loads the document first if needed, so even an existence check may read from the
            // index.
            bool result = GetFieldable(this, key) != null ? true: false;
            return result;
        }

        public void Remove(string key) {

            if (GetFieldable(this, key) != null) {

                if (m_document == null) {
                    LoadDocument();
                }

                // Removes every field with this name, including both the unstored indexed copy and
                // the compressed stored copy that Add writes for one compressed text value.
                m_document.RemoveFields(key);
                // Cleared because the cached value may belong to a removed field.
                m_lastKey = null;
                m_lastValue = null;
            }
            GC.KeepAlive(this);
        }

        public void LoadDocument(ISet<string> alwaysLoaded, ISet<string> lazyLoaded) {

            // Lucene.Net 4.8 loads stored fields eagerly, so lazy fields load with the others.
            var selector = new HashSet<string>(alwaysLoaded);
            selector.UnionWith(lazyLoaded);
            LoadDocument(selector);
        }

        public void LoadDocument(IList<string> fields) {

            // Duplicate names in the list collapse into one entry of the set.
            var selector = new HashSet<string>(fields);
            LoadDocument(selector);
        }

        public void LoadDocument(ISet<string> selector) {

            // Only the named stored fields come back; any other configured key then reads as its
            // type's default, as if missing. Any loaded document is replaced, dropping fields
            // added to it but not written to the index.
            m_document = m_indexReader.Document(m_documentId, selector);
            GC.KeepAlive(this);
        }

        public void LoadDocument() {

            // Uses the index's own field sets; this is the load that every lazy access in this
            // class triggers.
            LoadDocument(m_indexData.AlwaysLoadedFields, m_indexData.LazyLoadedFields);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Replaces every field under the key with the one value, unlike Set, which appends.
        /// </summary>
        public void ChangeFields(string key, object contents) {
            // Remove clears all old values and Set appends one. For a Text key given an empty
            // string, Set adds nothing, so the key ends up absent.
            Remove(key);
            Set(key, contents);
        }

        public void UnloadDocument() {

            // Unlike Squash, this keeps the cached DocumentLocation and DocumentScannedLocation,
            // so they still describe the earlier fields after a reload.
            m_document = null;
            m_lastKey = null;
            m_lastValue = null;
        }

        public Document Document {
            get {
                if (m_document == null) {
                    LoadDocument();
                }
                return m_document;
            }
            set {
                m_document = value;
            }
        }

        public Location DocumentLocation {
            get {
                // Built once from the Protocol and Location fields and then reused; only Squash
                // clears it.
                if (m_documentLocation == null) {
                    m_documentLocation = CreateDocumentLocation();
                }
                return m_documentLocation;
            }
        }

        public ScannedLocation DocumentScannedLocation {
            get {
                // Wraps DocumentLocation together with LastWriteTime and Size, so building it may
                // build the location first.
                if (m_documentScannedLocation == null) {
                    m_documentScannedLocation = CreateDocumentScannedLocation();
                }
                return m_documentScannedLocation;
            }
        }

        public string Protocol {
            get {
                string result = DocumentLocation.Protocol;
                GC.KeepAlive(this);
                return result;
            }
        }

        public string FolderName {
            get {
                string result = DocumentLocation.FolderName;
                GC.KeepAlive(this);
                return result;
            }
        }

        public string ItemName {
            get {
                string result = DocumentLocation.ItemName;
                GC.KeepAlive(this);
                return result;
            }
        }

        public long Size {
            get {
                long result = DocumentScannedLocation.Size;
                GC.KeepAlive(this);
                return result;
            }
        }

        public DateTime LastUpdated {
            get {
                DateTime result = DocumentScannedLocation.LastUpdated;
                GC.KeepAlive(this);
                return result;
            }
        }

        public int DocumentId {
            get {
                return m_documentId;
            }
            set {
                // Clears the value cache but keeps any loaded document, so fields still come from
                // the old document until LoadDocument or UnloadDocument is called.
                m_documentId = value;
                m_lastKey = null;
                m_lastValue = null;
            }
        }

        public float Score {
            get {
                return m_score;
            }
            set {
                m_score = value;
            }
        }

        #endregion

        #region Methods ...

        public static DateTime UtcToLocalTime(DateTime utcTime) {

            // Only UTC input is accepted; Local or Unspecified kinds throw instead of being
            // guessed.
            if (utcTime.Kind != DateTimeKind.Utc) {
                throw new ArgumentOutOfRangeException("utcTime", utcTime, "Non-UTC date/time passed");
            }

            DateTime result = default(DateTime);
            try {
                // If ConvertTime rejects the value, the fallback keeps the clock reading and only
                // relabels its Kind, so 12:00 UTC comes back as 12:00 local with no offset
                // applied.
                result = TimeZoneInfo.ConvertTime(utcTime, TimeZoneInfo.Local);
            } catch (ArgumentException) {
                result = DateTime.SpecifyKind(utcTime, DateTimeKind.Local);
            }

            return result;
        }

        public static DateTime LocalTimeToUtc(DateTime localTime) {

            if (localTime.Kind != DateTimeKind.Local) {
                throw new ArgumentOutOfRangeException("localTime", localTime, "Non-local date/time passed");
            }

            DateTime result = default(DateTime);
            try {
                // Same fallback in reverse: on ArgumentException the clock value is kept and only
                // marked Utc.
                result = TimeZoneInfo.ConvertTime(localTime, TimeZoneInfo.Utc);
            } catch (ArgumentException) {
                result = DateTime.SpecifyKind(localTime, DateTimeKind.Utc);
            }

            return result;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000")]
        public static string Decompress(byte[] data) {

            // Expects raw Deflate data as Compress writes it, decoded as UTF-8; input that isn't
            // valid Deflate makes the read throw.
            using (MemoryStream dataStream = new MemoryStream(data))
            using (DeflateStream decompress = new DeflateStream(dataStream, CompressionMode.Decompress))
            using (StreamReader decoder = new StreamReader(decompress, new UTF8Encoding())) {
                return decoder.ReadToEnd();
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000")]
        public static byte[] Compress(string value) {

            using (MemoryStream dataStream = new MemoryStream()) {
                using (DeflateStream compress = new DeflateStream(dataStream, CompressionMode.Compress))
                using (StreamWriter encoder = new StreamWriter(compress, new UTF8Encoding())) {
                    encoder.Write(value);
                }
                // Runs only after the writer and DeflateStream are disposed, which flushes the
                // final compressed block into dataStream; ToArray still works on the closed
                // MemoryStream.
                return dataStream.ToArray();
            }
        }

        private static void Clone(IIndexableField source, Metadata destination) {

            if (source == null) {
                throw new ArgumentNullException("source");
            } else if (destination == null) {
                throw new ArgumentNullException("destination");
            }

            string name = source.Name;
            // The configuration comes from the destination's index, so fields it doesn't know are
            // skipped.
            FieldConfiguration fieldConfiguration = destination.FieldConfigurations[name];
            // Only stored fields are copied, since unstored ones have no value to read back.
            if (fieldConfiguration != null && fieldConfiguration.Store == Field.Store.YES) {
                // Each value is read with the same Extract helper Get uses and re-added through
                // Set, so DateTime stays in whole seconds and Text is compressed again under the
                // destination's configuration.
                switch (fieldConfiguration.MarshalAs) {
                    case FieldType.Double:
                        double valueF = ExtractDouble(source);
                        destination.Set(name, valueF);
                        break;
                    case FieldType.Single:
                        float valueE = ExtractSingle(source);
                        destination.Set(name, valueE);
                        break;
                    case FieldType.Int:
                        int valueD = ExtractInt(source);
                        destination.Set(name, valueD);
                        break;
                    case FieldType.Long:
                        long valueC = ExtractLong(source);
                        destination.Set(name, valueC);
                        break;
                    case FieldType.DateTime:
                        DateTime valueB = ExtractDateTime(source);
                        destination.Set(name, valueB);
                        break;
                    case FieldType.Text:
                        string valueA = ExtractText(source);
                        destination.Set(name, valueA);
                        break;
                    case FieldType.Binary:
                        byte[] value = ExtractBinary(source);
                        destination.Set(name, value);
                        break;
                }
            }
        }

        public static Metadata Clone(Index indexData, Document input) {

            if (indexData == null) {
                throw new ArgumentNullException("indexData");
            } else if (input == null) {
                throw new ArgumentNullException("source");
            }

            // The clone starts empty; a name that occurs several times is copied once per
            // occurrence, in order.
            Metadata destination = new Metadata(indexData);
            foreach (IIndexableField fieldable in input.Fields) {
                Clone(fieldable, destination);
            }

            return destination;
        }

        public static Metadata Clone(Metadata input) {

            if (input == null) {
                throw new ArgumentNullException("input");
            }

            // Loads the source document if needed, so cloning a reader-backed instance reads its
            // configured stored fields from the index.
            if (input.m_document == null) {
                input.LoadDocument();
            }
            Document document = input.m_document;
            // The result shares the index but has no reader, DocumentId 0 and Score 0.
            Metadata result = Clone(input.m_indexData, document);
            return result;
        }

        public Metadata Clone() {
            return Clone(this);
        }

        /// <summary>
        /// Drops the document, the value cache and both derived locations, so the next access
        /// reloads from the reader and rebuilds everything from fresh fields.
        /// </summary>
        public virtual void Squash() {

            m_document = null;
            m_lastKey = null;
            m_lastValue = null;
            m_documentLocation = null;
            m_documentScannedLocation = null;
        }

        #endregion

        #region Overrides ...

        protected object Get(string key) {

            // Single-entry cache of the last read key. Adding or removing fields, unloading the
            // document, changing DocumentId or Squash clears it.
            if (m_lastKey == key) {
                GC.KeepAlive(this);
                return m_lastValue;
            }

            // An unknown key throws here, before any loading, so every readable key must be
            // configured in the index.
            FieldConfiguration fieldConfiguration = FieldConfigurations[key];
            if (fieldConfiguration == null) {
                throw new ArgumentOutOfRangeException("field", key, "No matching field configuration found");
            }

            ValueBuilder builder;
            // A missing field yields its type's default instead of an error: empty string, zero,
            // DateTime.MinValue as UTC, or null bytes.
            switch (fieldConfiguration.MarshalAs) {
                case FieldType.Double:
                    builder = m_doubleValueBuilder;
                    break;
                case FieldType.Single:
                    builder = m_singleValueBuilder;
                    break;
                case FieldType.Int:
                    builder = m_int32ValueBuilder;
                    break;
                case FieldType.Long:
                    builder = m_in64ValueBuilder;
                    break;
                case FieldType.DateTime:
                    builder = m_dateTimeValueBuilder;
                    break;
                case FieldType.Text:
                    builder = m_stringValueBuilder;
                    break;
                case FieldType.Binary:
                    builder = m_binaryValueBuilder;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("field", key, "No matching field marshal type found");
            }
            GC.KeepAlive(this);
            // Builders use GetField, which returns the first field with this name, so a key
            // holding several values reads as its first one.
            object value = builder(this, key);

            // Stored only after the builder returns, so a builder that throws leaves the previous
            // cache entry in place.
            m_lastKey = key;
            m_lastValue = value;

            return value;
        }

        protected void Set(string field, byte[] contents, FieldConfiguration fieldConfiguration) {

            // Stored but not indexed, so the bytes can be read back but not searched; the
            // configuration is not consulted.
            Field destination = new StoredField(field, contents);
            AddFieldable(destination);
        }

        protected void Set(string field, DateTime contents, FieldConfiguration fieldConfiguration) {

            // Rejects Local and Unspecified kinds so every stored instant is UTC.
            if (contents.Kind != DateTimeKind.Utc) {
                throw new ArgumentOutOfRangeException("contents", contents, "Non-UTC date/time passed");
            }

            // Whole seconds since 0001-01-01, with the fraction dropped: 25,000,000 ticks (2.5 s)
            // becomes 2, which reads back as 20,000,000 ticks.
            long value = contents.Ticks / TimeSpan.TicksPerSecond;
            Int64Field destination = new Int64Field(field, value, fieldConfiguration.Store);
            AddFieldable(destination);
        }

        protected void Set(string field, long contents, FieldConfiguration fieldConfiguration) {

            Int64Field destination = new Int64Field(field, contents, fieldConfiguration.Store);
            AddFieldable(destination);
        }

        protected void Set(string field, int contents, FieldConfiguration fieldConfiguration) {

            Int32Field destination = new Int32Field(field, contents, fieldConfiguration.Store);
            AddFieldable(destination);
        }

        protected void Set(string field, float contents, FieldConfiguration fieldConfiguration) {

            SingleField destination = new SingleField(field, contents, fieldConfiguration.Store);
            AddFieldable(destination);
        }

        protected void Set(string field, double contents, FieldConfiguration fieldConfiguration) {

            DoubleField destination = new DoubleField(field, contents, fieldConfiguration.Store);
            AddFieldable(destination);
        }

        protected void Set(string field, string contents, FieldConfiguration fieldConfiguration) {

            // An empty string adds no field; a null string throws at Length.
            if (contents.Length > 0) {
                Add(field, contents, fieldConfiguration);
            }
        }

        /// <summary>
        /// Boxed values are unboxed to the exact configured type, so 5 (an int) for a Long key
        /// throws InvalidCastException and must be 5L. Every path appends, leaving any existing
        /// value beside the new one.
        /// </summary>
        protected void Set(string key, object contents) {

            FieldConfiguration fieldConfiguration = FieldConfigurations[key];
            if (fieldConfiguration == null) {
                throw new ArgumentOutOfRangeException("field", key, "No matching field configuration found");
            }

            switch (fieldConfiguration.MarshalAs) {
                case FieldType.Double:
                    double valueF = (double)contents;
                    DoubleField destinationF = new DoubleField(key, valueF, fieldConfiguration.Store);
                    AddFieldable(destinationF);
                    break;
                case FieldType.Single:
                    float valueE = (float)contents;
                    SingleField destinationE = new SingleField(key, valueE, fieldConfiguration.Store);
                    AddFieldable(destinationE);
                    break;
                case FieldType.Int:
                    int valueD = (int)contents;
                    Int32Field destinationD = new Int32Field(key, valueD, fieldConfiguration.Store);
                    AddFieldable(destinationD);
                    break;
                case FieldType.Long:
                    long valueC = (long)contents;
                    Int64Field destinationC = new Int64Field(key, valueC, fieldConfiguration.Store);
                    AddFieldable(destinationC);
                    break;
                case FieldType.DateTime:
                    DateTime valueB = (DateTime)contents;
                    // Goes through the typed overload so the UTC check and the seconds conversion
                    // apply.
                    Set(key, valueB, fieldConfiguration);
                    break;
                case FieldType.Text:
                    string valueA = (string)contents;
                    // Same rule as the string overload: empty text adds nothing and null throws.
                    if (valueA.Length > 0) {
                        Add(key, valueA, fieldConfiguration);
                    }
                    break;
                case FieldType.Binary:
                    byte[] value = (byte[])contents;
                    // Binary values are always stored and ignore the configuration's Store
                    // setting.
                    AddFieldable(new StoredField(key, value));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("field", key, "No matching field marshal type found");
            }
        }

        protected virtual void raise_Announce(object sender, ReportEventArgs e) {

            // Copied to a local so a concurrent remove can't turn it null between the check and
            // the call.
            EventHandler<ReportEventArgs> handler = m_announce;
            if (handler != null) {
                handler(sender, e);
            }
        }

        protected virtual void OnAnnounce(Report message) {
            raise_Announce(this, new ReportEventArgs(message));
        }

        protected virtual Location CreateDocumentLocation() {

            // Get's result is cast to string, so both keys must be configured as Text; a missing
            // field reads as an empty string.
            string protocol = (string)Get("Protocol");
            string location = (string)Get("Location");
            // Per-protocol details come from the index, keyed by the protocol string.
            string details = m_indexData[protocol];
            GC.KeepAlive(this);
            return new Location(protocol, location, details);
        }

        protected virtual ScannedLocation CreateDocumentScannedLocation() {

            // LastWriteTime must be configured as DateTime and Size as Long for these casts;
            // missing fields give DateTime.MinValue and 0.
            DateTime lastWriteTime = (DateTime)Get("LastWriteTime");
            long size = (long)Get("Size");
            return new ScannedLocation(DocumentLocation, lastWriteTime, size);
        }

        #endregion

        #region Fields ...

        private EventHandler<ReportEventArgs> m_announce;
        public virtual event EventHandler<ReportEventArgs> Announce {

            // Synchronized locks the instance so concurrent subscribes and unsubscribes don't lose
            // handlers; Combine and Remove return new delegates, so the copy in raise_Announce
            // never changes under it.
            [MethodImpl(MethodImplOptions.Synchronized)] 
            add {
                m_announce = (EventHandler<ReportEventArgs>)Delegate.Combine(m_announce, value);
                GC.KeepAlive(this);
            }

            [MethodImpl(MethodImplOptions.Synchronized)] 
            remove {
                m_announce = (EventHandler<ReportEventArgs>)Delegate.Remove(m_announce, value);
                GC.KeepAlive(this);
            }
        }

        #endregion

        #region Constructors ...

        static Metadata() {

            // Filled once, before any instance exists, so Get dispatches to shared delegates
            // without creating one per call.
            m_stringValueBuilder = BuildStringValue;
            m_doubleValueBuilder = BuildDoubleValue;
            m_singleValueBuilder = BuildSingleValue;
            m_int32ValueBuilder = BuildInt32Value;
            m_in64ValueBuilder = BuildInt64Value;
            m_dateTimeValueBuilder = BuildDateTimeValue;
            m_binaryValueBuilder = BuildBinaryValue;
        }

        #endregion

        #region Properties ...

        protected Index IndexData {
            get {
                return m_indexData;
            }
        }

        protected FieldConfigurationDictionary FieldConfigurations {
            get {
                // Every Get and Set looks its key up here, so these configurations decide which
                // keys are accepted.
                FieldConfigurationDictionary result = m_indexData.FieldConfigurations;
                GC.KeepAlive(this);
                return result;
            }
        }

        private string FolderSeparator {
            get {
                // Reading this may load the document and build DocumentLocation.
                string result = DocumentLocation.FolderSeparator;
                GC.KeepAlive(this);
                return result;
            }
        }

        #endregion

        #region Methods ...

        private void Add(string field, string contents, FieldConfiguration fieldConfiguration) {

            Field destination;
            // Compressed form is kept only if it isn't larger, comparing bytes against characters:
            // 1,000 characters compressing to 40 bytes use the compressed form, while 10
            // characters growing to 12 bytes keep the plain field.
            if (fieldConfiguration.Compression == CompressionType.Compressed) {
                byte[] compressedContents = Compress(contents);
                if (compressedContents.Length > contents.Length) {
                    destination = new Field(field, contents, fieldConfiguration.Store, fieldConfiguration.Index, fieldConfiguration.TermVector);

                } else {
                    // The text stays searchable through this unstored field while the stored value
                    // becomes the bytes, which ExtractText decompresses on read. Added first, so
                    // an in-memory GetField finds the plain text.
                    AddFieldable(new Field(field, contents, Field.Store.NO, fieldConfiguration.Index, fieldConfiguration.TermVector));
                    destination = new StoredField(field, compressedContents);
                }

            } else {
                destination = new Field(field, contents, fieldConfiguration.Store, fieldConfiguration.Index, fieldConfiguration.TermVector);
            }
            AddFieldable(destination);
        }

        private static Int64Field ObtainNumericField(string field, FieldConfiguration fieldConfiguration) {

            // Long field holding 0, with the configured Store setting.
            return new Int64Field(field, 0L, fieldConfiguration.Store);
        }

        private static ValueBuilder ObtainStringValueBuilder() {
            return m_stringValueBuilder;
        }

        private static ValueBuilder ObtainDoubleValueBuilder() {
            return m_doubleValueBuilder;
        }

        private static ValueBuilder ObtainSingleValueBuilder() {
            return m_singleValueBuilder;
        }

        private static ValueBuilder ObtainInt32ValueBuilder() {
            return m_int32ValueBuilder;
        }

        private static ValueBuilder ObtainInt64ValueBuilder() {
            return m_in64ValueBuilder;
        }

        private static ValueBuilder ObtainDateTimeValueBuilder() {
            return m_dateTimeValueBuilder;
        }

        private static ValueBuilder ObtainBinaryValueBuilder() {
            return m_binaryValueBuilder;
        }

        /// <summary>
        /// Same caching as the end of Get, but the caller chooses the builder, so no configuration
        /// lookup happens.
        /// </summary>
        private object GetValue(string field, ValueBuilder builder) {

            object value = builder(this, field);

            m_lastKey = field;
            m_lastValue = value;

            return value;
        }

        private static object BuildStringValue(Metadata document, string field) {

            // Empty when absent; compressed stored text is decompressed by ExtractText.
            string value = string.Empty;
            var fieldable = GetFieldable(document, field);
            if (fieldable != null) {
                value = ExtractText(fieldable);
            }

            return value;
        }

        private static object BuildDoubleValue(Metadata document, string field) {

            object value = default(double);
            var fieldable = GetFieldable(document, field);
            if (fieldable != null) {
                value = ExtractDouble(fieldable);
            }

            return value;
        }

        private static object BuildSingleValue(Metadata document, string field) {

            object value = default(float);
            var fieldable = GetFieldable(document, field);
            if (fieldable != null) {
                value = ExtractSingle(fieldable);
            }

            return value;
        }

        private static object BuildInt32Value(Metadata document, string field) {

            object value = default(int);
            var fieldable = GetFieldable(document, field);
            if (fieldable != null) {
                value= ExtractInt(fieldable);
            }

            return value;
        }

        private static object BuildInt64Value(Metadata document, string field) {

            object value = default(long);
            var fieldable = GetFieldable(document, field);
            if (fieldable != null) {
                value = ExtractLong(fieldable);
            }

            return value;
        }

        private static object BuildDateTimeValue(Metadata document, string field) {

            object value;
            var fieldable = GetFieldable(document, field);
            if (fieldable != null) {
                value = ExtractDateTime(fieldable);
            } else {
                // MinValue is marked UTC so it passes the UTC check if written back through Set.
                value = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
            }

            return value;
        }

        private static object BuildBinaryValue(Metadata document, string field) {

            byte[] value = null;
            var fieldable = GetFieldable(document, field);
            // Checking for binary content first makes a non-binary field read as null instead of
            // throwing in ExtractBinary.
            if (fieldable != null && fieldable.GetBinaryValue() != null) {
                value = ExtractBinary(fieldable);
            }

            return value;
        }

        private static double ExtractDouble(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            }

            // Numbers are read back through their invariant string form; text that isn't a number
            // throws FormatException.
            double result = double.Parse(field.GetStringValue(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return result;
        }

        private static float ExtractSingle(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            }

            float result = float.Parse(field.GetStringValue(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return result;
        }

        private static int ExtractInt(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            }

            int result = int.Parse(field.GetStringValue(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return result;
        }

        private static long ExtractLong(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            }

            // Also serves DateTime, whose stored value is a count of seconds.
            long result = long.Parse(field.GetStringValue(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return result;
        }

        private static DateTime ExtractDateTime(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            }

            DateTime result;
            // Seconds back to ticks, e.g. 2 becomes 20,000,000, marked UTC.
            long value = ExtractLong(field) * TimeSpan.TicksPerSecond;
            result = new DateTime(value, DateTimeKind.Utc);
            return result;
        }

        private static string ExtractText(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            }

            string result;
            // Any binary value under a text key is taken as Deflate-compressed UTF-8, as Add
            // writes it.
            if (field.GetBinaryValue() != null) {
                result = Decompress(ExtractBinary(field));

            } else {
                result = field.GetStringValue();
            }

            return result;
        }

        private static string ExtractString(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            }

            // Unlike ExtractText, no decompression is done.
            string result = field.GetStringValue();
            return result;
        }

        private static byte[] ExtractBinary(IIndexableField field) {

            if (field == null) {
                throw new ArgumentNullException("field");
            } else if (field.GetBinaryValue() == null) {
                throw new ArgumentOutOfRangeException("field", field, "Field type must be binary");
            }

            // BytesRef may point into a larger array, so only Length bytes from Offset are copied
            // into a new array.
            BytesRef bytes = field.GetBinaryValue();
            byte[] result = new byte[bytes.Length];
            Array.Copy(bytes.Bytes, bytes.Offset, result, 0, bytes.Length);
            return result;
        }

        private void AddFieldable(IIndexableField fieldable) {

            // Loads first so the new field joins the document's existing stored fields; without a
            // document there is nothing to add to.
            if (m_document == null) {
                LoadDocument();
            }

            m_document.Add(fieldable);
            // The key may have gained a field, so any cached value could be stale.
            m_lastKey = null;
            m_lastValue = null;
            GC.KeepAlive(this);
        }

        private static IIndexableField GetFieldable(Metadata document, string field) {

            // The lazy load point for every read; without a loaded document it needs a reader and
            // a valid DocumentId.
            if (document.m_document == null) {
                document.LoadDocument();
            }

            var result = document.m_document.GetField(field);
            return result;
        }

        private IIndexableField GetFieldable(string field) {
            return GetFieldable(this, field);
        }

        #endregion

        #region Constants ...

        /// <summary>
        /// Per-type reader: given an instance and a key, returns the boxed value or the type's
        /// default.
        /// </summary>
        private delegate object ValueBuilder(Metadata document, string field);

        #endregion

        #region Fields ...

        private IndexReader m_indexReader;
        private Document m_document;
        private Index m_indexData;
        /// <summary>
        /// One-entry read cache with m_lastValue: the last key read through Get or GetValue, always
        /// set and cleared together with its value.
        /// </summary>
        private string m_lastKey;
        private object m_lastValue;
        /// <summary>
        /// Document number in the reader that LoadDocument reads; starts at 0.
        /// </summary>
        private int m_documentId;
        private float m_score;
        private Location m_documentLocation;
        private ScannedLocation m_documentScannedLocation;
        /// <summary>
        /// Static per-type readers, one for each FieldType, filled by the static constructor.
        /// </summary>
        private static ValueBuilder m_stringValueBuilder;
        private static ValueBuilder m_doubleValueBuilder;
        private static ValueBuilder m_singleValueBuilder;
        private static ValueBuilder m_int32ValueBuilder;
        private static ValueBuilder m_in64ValueBuilder;
        private static ValueBuilder m_dateTimeValueBuilder;
        private static ValueBuilder m_binaryValueBuilder;

        #endregion
    }
}
