namespace Pellenex.ValvaRo.Indexer.Components
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using Cyredor.Search;
    using global::ValvaRo.CentralMetadataStore.Models;
    using global::ValvaRo.Search;

    /// <summary>
    /// The data transfer communicator for the software's indexer.
    /// </summary>
    public class DataCommunicator
    {
        /// <summary>
        /// Directory path where queue resides.
        /// </summary>
        private readonly string queueDirectory;

        /// <summary>
        /// The connection string to the database queue.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCommunicator" /> class.
        /// </summary>
        /// <param name="baseDirectory">The path to the root of the queue storage area.</param>
        public DataCommunicator(string baseDirectory)
            : this(baseDirectory, QueueName)
        {
            // Do nothing.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCommunicator" /> class.
        /// </summary>
        /// <param name="baseDirectory">The path to the root of the queue storage area.</param>
        /// <param name="queueName">The name of the queue.</param>
        public DataCommunicator(string baseDirectory, string queueName)
        {
            if (string.IsNullOrWhiteSpace(baseDirectory))
                throw new ArgumentNullException("baseDirectory");

            if (string.IsNullOrWhiteSpace(queueName))
                throw new ArgumentNullException("queueName");

            // The queue lives in its own folder under the base directory, because Destroy deletes
            // that whole folder.
            this.queueDirectory =
                DataCommunicator.GenerateDatabaseDirectory(baseDirectory, queueName);

            string databasePath =
                DataCommunicator.GenerateDatabasePath(this.queueDirectory);

            this.connectionString = string.Format(
                    CultureInfo.InvariantCulture,
                    "Data Source={0}",
                    databasePath
                    );
        }

        /// <summary>
        /// Gets the name of the queue.
        /// </summary>
        /// <value>The name of the queue.</value>
        public static string QueueName
        {
            get
            {
                // The default queue name becomes a folder name, so it must stay valid as a path
                // segment.
                return "ValvaRo - Data";
            }
        }

        /// <summary>
        /// Destroys and creates the queue.
        /// </summary>
        public void Recreate()
        {
            // Destroy clears the records before deleting the folder, and Create then rebuilds the
            // table, so a recreated queue always starts empty.
            this.Destroy();
            this.Create();
        }

        /// <summary>
        /// Creates the queue.
        /// </summary>
        public void Create()
        {
            if (!Directory.Exists(this.queueDirectory))
            {
                Directory.CreateDirectory(this.queueDirectory);
            }

            this.CreateQueue();
        }

        /// <summary>
        /// Destroys the queue.
        /// </summary>
        public void Destroy()
        {
            // Opening the connection creates the database file if it is absent, so the directory
            // must already exist here; if it does not, the open fails before the delete is tried.
            this.DeleteQueue();

            // An IOException, such as a file still locked, is swallowed, so the folder may survive
            // with its records already deleted.
            try
            {
                Directory.Delete(this.queueDirectory, true);
            }
            catch (IOException)
            { }
        }

        /// <summary>
        /// Serializes the specified data.
        /// </summary>
        /// <param name="data">The data to serialize.</param>
        public void Serialize(object data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Each call replaces whatever record was stored before, because Write clears the table
            // first; the queue holds at most one item.
            this.Write(DataCommunicator.SerializeData(data));
        }

        /// <summary>
        /// Deserializes the data.
        /// </summary>
        /// <returns>The deserialized data.</returns>
        public object Deserialize()
        {
            byte[] bytes = this.Read();

            // A null result means nothing is queued or the read failed; callers cannot tell these
            // two cases apart.
            if (bytes == null)
            {
                return null;
            }

            return DataCommunicator.DeserializeData(bytes);
        }

        /// <summary>
        /// Serializes the data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The data in serialized form.</returns>
        private static byte[] SerializeData(object data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // The deflate stream must be disposed before ToArray, because the final compressed
            // block is written only on close.
            using (var memoryStream = new MemoryStream())
            {
                using (var deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress))
                {
                    var binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(deflateStream, data);
                }

                // ToArray still works after the inner using has closed the memory stream.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes the data.
        /// </summary>
        /// <param name="bytes">The serialized data.</param>
        /// <returns>The deserialized data.</returns>
        private static object DeserializeData(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            using (var memoryStream = new MemoryStream(bytes))
            using (var deflateStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
            {
                // Any process can write to the queue file, so only the types of the statistics
                // written here are read back.
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new StatisticsBinder();
                return binaryFormatter.Deserialize(deflateStream);
            }
        }

        /// <summary>
        /// Generates the queue directory path.
        /// </summary>
        /// <param name="baseDirectory">The base directory.</param>
        /// <param name="queueName">Name of the queue.</param>
        /// <returns>The new queue directory path.</returns>
        private static string GenerateDatabaseDirectory(string baseDirectory, string queueName)
        {
            if (string.IsNullOrWhiteSpace(baseDirectory))
                throw new ArgumentNullException("baseDirectory");

            if (string.IsNullOrWhiteSpace(queueName))
                throw new ArgumentNullException("queueName");

            return Path.Combine(baseDirectory, queueName);
        }

        /// <summary>
        /// Generates the queue database path.
        /// </summary>
        /// <param name="queueDirectory">Directory of the queue.</param>
        /// <returns>The new database file path.</returns>
        private static string GenerateDatabasePath(string queueDirectory)
        {
            if (string.IsNullOrWhiteSpace(queueDirectory))
                throw new ArgumentNullException("queueDirectory");

            return Path.Combine(queueDirectory, "queue.s3db");
        }

        /// <summary>
        /// Deletes all queued records.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        private static void DeleteRecords(SQLiteConnection connection)
        {
            // ExecuteScalar is used for a statement that returns no rows; only its side effect
            // counts.
            const string DeleteMessageQuery = "DELETE FROM Messages";

            using (SQLiteCommand deleteCommand = new SQLiteCommand(DeleteMessageQuery, connection))
            {
                deleteCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Creates the queue.
        /// </summary>
        private void CreateQueue()
        {
            // AUTOINCREMENT keeps record ids rising even after deletes, so ordering by id reflects
            // write order.
            const string CreateMessagesQuery =
                "CREATE TABLE IF NOT EXISTS [Messages]" +
                "([MessageId] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
                "[Message] BLOB NOT NULL)";

            using (var connection = new SQLiteConnection(this.connectionString))
            {
                connection.Open();
                using (SQLiteCommand createCommand = new SQLiteCommand(CreateMessagesQuery, connection))
                {
                    createCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the queue.
        /// </summary>
        private void DeleteQueue()
        {
            using (var connection = new SQLiteConnection(this.connectionString))
            {
                connection.Open();
                DeleteRecords(connection);
            }
        }

        /// <summary>
        /// Writes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        private void Write(byte[] data)
        {
            const string WriteMessageQuery =
                "INSERT INTO Messages ( Message ) VALUES ( @messsageText )";

            using (var connection = new SQLiteConnection(this.connectionString))
            {
                // Open the connection.
                connection.Open();

                // The delete and the insert share one transaction, so a reader never sees an empty
                // table between them.
                using (SQLiteTransaction transcation = connection.BeginTransaction())
                {
                    // First delete the stored record.
                    DataCommunicator.DeleteRecords(connection);

                    using (SQLiteCommand writeCommand = new SQLiteCommand(WriteMessageQuery, connection))
                    {
                        writeCommand.Parameters.Add(new SQLiteParameter("@messsageText", data));
                        writeCommand.ExecuteNonQuery();
                    }

                    transcation.Commit();
                }
            }
        }

        /// <summary>
        /// Reads the first the serialized data.
        /// </summary>
        /// <returns>The serialized data.</returns>
        private byte[] Read()
        {
            // With only one row ever present, taking the last row of the ordered read gives the
            // latest write.
            const string ReadMessageQuery =
                    "SELECT MessageId, Message FROM Messages ORDER BY MessageId";

            byte[] message = null;

            try
            {
                using (var connection = new SQLiteConnection(this.connectionString))
                {
                    // Open the connection.
                    connection.Open();

                    using (SQLiteCommand readCommand = new SQLiteCommand(ReadMessageQuery, connection))
                    using (SQLiteDataReader reader = readCommand.ExecuteReader())
                    {
                        // The loop keeps overwriting the value, so if several rows exist, the
                        // highest id wins.
                        while (reader.Read())
                        {
                            message = (byte[])reader[1];
                        }
                    }
                }
            }
            catch (SQLiteException)
            { }

            return message;
        }

        /// <summary>
        /// Binds only the types that make up the indexer statistics written to the queue, and
        /// refuses every other type.
        /// </summary>
        private sealed class StatisticsBinder : SerializationBinder
        {
            /// <summary>
            /// The statistics, their tuning and filing locations, and the members that may be
            /// written by their declared types when empty. The scanner tuning's announcements are
            /// relayed to the tuning, so that handler is written as a delegate with its method.
            /// </summary>
            private static readonly HashSet<Type> ExpectedTypes = new HashSet<Type>
            {
                typeof(IndexStatistics),
                typeof(IndexerTuning),
                typeof(ScannerQueueTuning),
                typeof(BuilderQueueTuning),
                typeof(List<IndexerFilingLocation>),
                typeof(IndexerFilingLocation),
                typeof(OutlookLocationType),
                typeof(Location),
                typeof(ScannedLocation),
                typeof(IndexDocument),
                typeof(List<TimeSpan>),
                typeof(DateTime?),
                typeof(bool?),
                typeof(Guid),
                typeof(object),
                Type.GetType("System.DelegateSerializationHolder"),
                Type.GetType("System.DelegateSerializationHolder+DelegateEntry"),
                Type.GetType("System.Reflection.MemberInfoSerializationHolder"),
                typeof(Type[]),
            };

            /// <summary>
            /// Returns the named type when it is one of the expected types.
            /// </summary>
            /// <param name="assemblyName">The assembly name of the serialized type.</param>
            /// <param name="typeName">The name of the serialized type.</param>
            /// <returns>The type.</returns>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !ExpectedTypes.Contains(type))
                    throw new SerializationException("Unexpected type in the queue: " + typeName);

                return type;
            }
        }
    }
}
