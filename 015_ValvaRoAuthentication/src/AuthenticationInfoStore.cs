using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ValvaRo.Authentication
{
    /// <summary>
    /// Authentication store abstraction using SQLite.
    /// </summary>
    public class AuthenticationInfoStore : IDisposable, IAuthenticationInfoStore
    {
        /// <summary>
        /// Define by the standard/consumer of the interface <see cref="IDisposable"/>
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Parameterless constructor for consumers to create an Auth store reference directly.
        /// </summary>
        public AuthenticationInfoStore()
        {

        }

        /// <summary>
        /// Constructor to be used from the clients (clients of the class).
        /// Calling this variant of the constructor takes care of ensuring 
        /// the database is created and upgraded.
        /// </summary>
        /// <param name="createDatabaseIfNotExists">if set to <c>true</c> [create database if not exists].</param>
        public AuthenticationInfoStore(bool createDatabaseIfNotExists)
        {
            // The parameterless constructor skips this, so callers using it rely on the table
            // already existing.
            if (createDatabaseIfNotExists)
            {
                this.CreateOrUpgradeDatabase();
            }
        }

        /// <summary>
        /// Gets the local application data directory.
        /// </summary>
        /// <value>
        /// The local application data directory.
        /// </value>
        private static string LocalApplicationDataDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brineLix", "ValvaRo");

        /// <summary>
        /// Implementation of <see cref="IDisposable.Dispose"/> interface
        /// </summary>
        public void Dispose()
        {
            // Dispose only sets a flag; each method opens and closes its own connection, so there
            // is nothing else to release.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Creates <see cref="IAuthenticationInfo"/> authentication store.
        /// </summary>
        /// <param name="authStoreInfo">Details of the object <see cref="IAuthenticationInfo"/> is passed as Params <see cref="IAuthenticationInfo"/></param>
        /// <returns>
        ///     Either True or False.
        ///     True indicates that with the passed params, the insert operation was succeffull as usual. 
        ///     False indicates otherwise, implying that the insert operation failed
        /// </returns>
        public bool CreateAuthenticationInfo(IAuthenticationInfo authStoreInfo)
        {
            this.CheckDisposed();
            string credentialSourceName = authStoreInfo.CredentialSourceName;
            // SharePoint-style source names are normalised first, as GetAuthenticationInfo does, so
            // personal and admin sites map onto the main site's record.
            if ((new List<string> { "sharepoint", "graph", "sharepointgraph", "teams" }).Any(p => p.Equals(authStoreInfo.Protocol, StringComparison.OrdinalIgnoreCase)))
            {
                credentialSourceName = this.ResolveOneDriveAndAdminLocation(credentialSourceName);
            }
            int noOfRecordsEffected;
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();
                using (var unitOfWork = this.BeginTransaction(sqlAuthStoreDb))
                using (var command = unitOfWork.Connection.CreateCommand())
                {
                    command.Transaction = unitOfWork; // Assigning the same transaction ensures the statement in the nested clause are executed as a single "logical" unit
                    // INSERT OR IGNORE relies on UNIQUE(CredentialSourceName, Protocol): a
                    // duplicate leaves the existing row untouched and affects zero rows, giving
                    // false.
                    command.CommandText = @"INSERT OR IGNORE INTO AuthInfo(CredentialSourceName, Protocol, AuthToken, Status, CreateTime, Token, ExpiresOn) " +
                                          @" VALUES (@credentialSourceName, @protocol, @authToken, @status, datetime('now'), @token , @expiresOn)";
                    command.Parameters.AddWithValue("@credentialSourceName", credentialSourceName);
                    command.Parameters.AddWithValue("@protocol", authStoreInfo.Protocol);
                    command.Parameters.AddWithValue("@authToken", authStoreInfo.AuthenticationToken);
                    // The enum is passed to the parameter directly, so its numeric value is what
                    // lands in the Status column.
                    command.Parameters.AddWithValue("@status", authStoreInfo.Status);
                    command.Parameters.AddWithValue("@token", authStoreInfo.Token);
                    command.Parameters.AddWithValue("@expiresOn", authStoreInfo.ExpiresOn);
                    noOfRecordsEffected = command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
            }

            // Zero rows means either a duplicate that was ignored or nothing inserted; callers
            // cannot tell which.
            return noOfRecordsEffected >= 1;
        }

        /// <summary>
        /// Updates <see cref="IAuthenticationInfo"/> authentication store.
        /// </summary>
        /// <param name="authStoreInfo">An instance of <see cref="IAuthenticationInfo"/> implementation is passed to the method updates the database with the params supplied.
        /// the way it works is <see cref="IAuthenticationInfo"/> instance object is fetched using <see cref="IAuthenticationInfoStore.GetAuthenticationInfo"/> API. Once a valid instance is available, the required attributes can then be modified.
        /// </param>
        /// <returns>
        ///     Either True or False.
        ///     True indicates that with the passed params, the insert operation was successfull as usual. 
        ///     False indicates otherwise, implying that the insert operation failed.
        /// </returns>  
        public bool UpdateAuthenticationInfo(IAuthenticationInfo authStoreInfo)
        {
            string credentialSourceName = string.Empty;
            // Uses the same normalisation as CreateAuthenticationInfo, so an update cannot
            // reintroduce a "-my" or "-admin" name that lookups would miss.
            if ((new List<string> { "sharepoint", "graph", "sharepointgraph", "teams" }).Any(p => p.Equals(authStoreInfo.Protocol, StringComparison.OrdinalIgnoreCase)))
            {
                credentialSourceName = this.ResolveOneDriveAndAdminLocation(authStoreInfo.CredentialSourceName);
            }
            else
            {
                credentialSourceName = authStoreInfo.CredentialSourceName;
            }

            int noOfRecordsEffected;
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();
                using (var command = new SQLiteCommand(sqlAuthStoreDb))
                {
                    // The row is matched by Id only, so Id must come from a previously read
                    // record; an Id of zero or an unknown Id updates nothing and returns false.
                    command.CommandText = @"UPDATE AuthInfo SET CREDENTIALSOURCENAME=@credentialSourceName, PROTOCOL = @protocol, AUTHTOKEN = @authToken, STATUS = @status, UpdateTime=datetime('now'), " +
                                          @" TOKEN = @token, EXPIRESON = @expiresOn WHERE ID=@id";
                    command.Parameters.AddWithValue("@credentialSourceName", credentialSourceName);
                    command.Parameters.AddWithValue("@protocol", authStoreInfo.Protocol);
                    command.Parameters.AddWithValue("@authToken", authStoreInfo.AuthenticationToken);
                    command.Parameters.AddWithValue("@status", authStoreInfo.Status);
                    command.Parameters.AddWithValue("@id", authStoreInfo.Id);
                    command.Parameters.AddWithValue("@token", authStoreInfo.Token);
                    command.Parameters.AddWithValue("@expiresOn", authStoreInfo.ExpiresOn);
                    noOfRecordsEffected = command.ExecuteNonQuery();
                    command.ExecuteNonQuery();
                }
                sqlAuthStoreDb.Close();
            }

            return noOfRecordsEffected >= 1;
        }


        private IList<IAuthenticationInfo> GetMissingAuthenticationInfoList()
        {
            this.CheckDisposed();
            // A record counts as missing when it is Unavailable or expires within five minutes.
            // For example, an ExpiresOn 4 minutes from now gives 00:04:00 <= 00:05:00 and is
            // included.
            return this.GetAuthenticationInfoList().Where(a => a.Status == AuthenticationInfoStatus.Unavailable || (a.ExpiresOn != null && (((DateTime)a.ExpiresOn).ToUniversalTime() - DateTime.UtcNow <= TimeSpan.FromMinutes(5)))).ToList();
        }

        /// <summary>
        /// Gets a list of all stored <see cref="IAuthenticationInfo"/> in the authentication store.
        /// </summary>
        /// <returns>Returns a list of authentication info which have been successfully created.</returns>
        public IList<IAuthenticationInfo> GetAuthenticationInfoList()
        {
            this.CheckDisposed();
            var authenticationInfoList = new List<IAuthenticationInfo>();
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();
                using (var command = sqlAuthStoreDb.CreateCommand())
                {
                    // Rows with personal or admin SharePoint names are excluded, since new records
                    // are stored under the normalised main site name.
                    command.CommandText = @"SELECT * FROM AuthInfo WHERE credentialsourcename not like '%-my.sharepoint.com' and credentialsourcename not like '%-admin.sharepoint.com'";
                    using (var reader = command.ExecuteReader())
                    {
                        // With no rows the loop is skipped and an empty list is returned, never
                        // null.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                AuthenticationInfo authInfo = new AuthenticationInfo();
                                // Columns are read by position: 0 Id, 1 CredentialSourceName, 2
                                // Protocol, 3 AuthToken, 4 Status, 7 Token, 8 ExpiresOn. This
                                // depends on SELECT * and on the columns being added in that order
                                // by the upgrade.
                                authInfo.Id = reader.GetInt32(0);
                                authInfo.CredentialSourceName = reader.GetString(1);
                                authInfo.Protocol = reader.GetString(2);
                                if (reader[3] != DBNull.Value)
                                    authInfo.AuthenticationToken = reader.GetFieldValue<byte[]>(3);
                                if (reader[7] != DBNull.Value)
                                    authInfo.Token = reader.GetFieldValue<byte[]>(7);
                                if (reader[8] != DBNull.Value)
                                    authInfo.ExpiresOn = reader.GetFieldValue<DateTime>(8);
                                // Status is read without a DBNull check, so a row whose Status is
                                // NULL throws here.
                                authInfo.Status = (AuthenticationInfoStatus)reader.GetInt32(4);
                                authenticationInfoList.Add(authInfo);
                            }
                        }
                    }
                    sqlAuthStoreDb.Close();
                }
            }
            return authenticationInfoList;
        }

        /// <summary>
        /// Gets a list of all stored <see cref="IAuthenticationInfo"/> in the authentication store for a specific protocol.
        /// </summary>
        /// <returns>Returns a list of authentication info which have been successfully created.</returns>
        public IList<IAuthenticationInfo> GetAuthenticationInfoList(string protocol)
        {
            this.CheckDisposed();
            var authenticationInfoList = new List<IAuthenticationInfo>();
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();
                using (var command = sqlAuthStoreDb.CreateCommand())
                {
                    // Protocol is compared case-insensitively, matching GetAuthenticationInfo, so
                    // "SharePoint" and "sharepoint" select the same rows.
                    command.CommandText = @"SELECT * FROM AuthInfo WHERE lower(protocol) = lower(@protocol)";
                    command.Parameters.AddWithValue("@protocol", protocol);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                AuthenticationInfo authInfo = new AuthenticationInfo();
                                authInfo.Id = reader.GetInt32(0);
                                authInfo.CredentialSourceName = reader.GetString(1);
                                authInfo.Protocol = reader.GetString(2);
                                authInfo.Status = (AuthenticationInfoStatus)reader.GetInt32(4);
                                if (reader[3] != DBNull.Value)
                                    authInfo.AuthenticationToken = reader.GetFieldValue<byte[]>(3);
                                if (reader[7] != DBNull.Value)
                                    authInfo.Token = reader.GetFieldValue<byte[]>(7);
                                if (reader[8] != DBNull.Value)
                                    authInfo.ExpiresOn = reader.GetFieldValue<DateTime>(8);
                                authenticationInfoList.Add(authInfo);
                            }
                        }
                    }
                    sqlAuthStoreDb.Close();
                }
            }
            return authenticationInfoList;
        }



        /// <summary>
        /// Retrieves a particular instance of <see cref="IAuthenticationInfo"/> based on the provided credential key.
        /// </summary>
        /// <param name="credentialSourceName">Identifies the path of the file system entity or Url of the SharePoint entity.</param>
        /// <param name="protocol">Essentially the connection type.</param>
        /// <returns>
        /// If found, returns an instance that represents the credentials, otherwise returns null.
        /// </returns>
        public IAuthenticationInfo GetAuthenticationInfo(string credentialSourceName, string protocol)
        {
            this.CheckDisposed();
            IAuthenticationInfo authenticationProperties = null;
            // These protocols use SharePoint-style names and are normalised before the lookup, as
            // CreateAuthenticationInfo and UpdateAuthenticationInfo do.
            if ((new List<string> { "sharepoint", "graph", "sharepointgraph", "teams" }).Any(p => p.Equals(protocol, StringComparison.OrdinalIgnoreCase)))
                credentialSourceName = this.ResolveOneDriveAndAdminLocation(credentialSourceName);
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();
                using (var command = sqlAuthStoreDb.CreateCommand())
                {
                    // lower() on both sides makes the match case-insensitive; the UNIQUE
                    // constraint is case-sensitive, so rows differing only in case could both
                    // match, and the last one read wins.
                    command.CommandText = @"SELECT * FROM AuthInfo WHERE lower(CredentialSourceName) = lower(@credentialSourceName) AND lower(protocol) = lower(@protocol)";
                    command.Parameters.AddWithValue("@credentialSourceName", credentialSourceName);
                    command.Parameters.AddWithValue("@protocol", protocol);
                    using (var reader = command.ExecuteReader())
                    {
                        if (!reader.HasRows)
                            return null;
                        while (reader.Read())
            {
                            authenticationProperties = new AuthenticationInfo();
                            authenticationProperties.Id = reader.GetInt32(0);
                            authenticationProperties.CredentialSourceName = reader.GetString(1);
                            authenticationProperties.Protocol = reader.GetString(2);
                            authenticationProperties.Status = (AuthenticationInfoStatus)reader.GetInt32(4);
                            if (reader[3] != DBNull.Value)
                                authenticationProperties.AuthenticationToken = reader.GetFieldValue<byte[]>(3);
                            if (reader[7] != DBNull.Value)
                                authenticationProperties.Token = reader.GetFieldValue<byte[]>(7);
                            if (reader[8] != DBNull.Value)
                                authenticationProperties.ExpiresOn = reader.GetFieldValue<DateTime>(8);
                        }
                    }
                    sqlAuthStoreDb.Close();
                }
            }

            return authenticationProperties;
        }

        #region PRIVATE_METHODS

        /// <summary>
        /// Creates the authentication store table if it does not exist and upgrades the required tables and structures.
        /// Proeprly disposing those instances and instantiated objects of the sqlite.
        /// </summary>
        private void CreateOrUpgradeDatabase()
        {

            // Token and ExpiresOn are not part of this statement; UpgradeDatabase adds them
            // afterwards, placing them at positions 7 and 8, which the readers depend on.
            string createQuery = @"CREATE TABLE IF NOT EXISTS [AuthInfo] (
                            [Id]    INTEGER PRIMARY KEY AUTOINCREMENT 
                                   ,[CredentialSourceName]   VARCHAR(2048)  NOT NULL
                                   ,[Protocol] VARCHAR(250) NOT NULL
                                   ,[AuthToken]   BLOB  
                                   ,Status INT    
                                   ,[CreateTime]        TIMESTAMP   DEFAULT CURRENT_TIMESTAMP NOT NULL
                                   ,[UpdateTime]        TIMESTAMP   DEFAULT CURRENT_TIMESTAMP, UNIQUE(CredentialSourceName, Protocol))";
            // SQLite creates the file but not its folder, which a new profile lacks.
            Directory.CreateDirectory(LocalApplicationDataDirectory);
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();

                using (var createCommand = new SQLiteCommand(createQuery))
                {
                    createCommand.Connection = sqlAuthStoreDb;
                    // Runs inside a transaction so the create statement commits as one unit.
                    createCommand.Transaction = BeginTransaction(sqlAuthStoreDb);
                    createCommand.ExecuteScalar();
                    createCommand.Transaction.Commit();
                }

                sqlAuthStoreDb.Close();
            }

            // Runs after the table exists, because the column checks read its table_info.
            this.UpgradeDatabase();
        }


        /// <summary>
        /// Checks the database connection by returning a instance or ready to process sql connection.
        /// </summary>
        /// <returns>Sql Connection</returns>
        /// <remarks>
        /// This was an additional piece of precaution taken care of, so that the methods call this method and would have the luxury
        ///  to deal with an isntance of sql connection than wriritng it in every method or method that would access the Database store.
        /// </remarks>
        private SQLiteConnection CheckDatabaseConnection()
        {
            // Each call returns a new, unopened connection; callers open it and own its disposal.
            // WAL journal mode lets readers in other windows proceed while one writes.
            return new System.Data.SQLite.SQLiteConnection(string.Format(CultureInfo.InvariantCulture, "Data Source={0};PRAGMA journal_mode=WAL", DatabasePath));
        }

        /// <summary>
        /// Gets the database path.
        /// </summary>
        /// <value>
        /// The database path.
        /// </value>
        private static string DatabasePath
        {
            get
            {
                return Path.Combine(LocalApplicationDataDirectory, "mmAuthStore.db");
            }
        }

        /// <summary>
        /// Checks if disposed.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">GetType</exception>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Begins the transaction.
        /// </summary>
        /// <param name="sqlAuthStoreDb">The SQL authentication store database.</param>
        /// <returns></returns>
        /// <exception cref="System.ObjectDisposedException">GetType</exception>
        private SQLiteTransaction BeginTransaction(SQLiteConnection sqlAuthStoreDb)
        {
            this.CheckDisposed();
            // With a null connection the check is false and the next line throws a
            // NullReferenceException.
            if (sqlAuthStoreDb?.State == ConnectionState.Closed)
            {
                sqlAuthStoreDb.Open();
            }
            return sqlAuthStoreDb.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Upgrades the database.
        /// </summary>
        /// <remarks>
        /// Need to be carried out incase of inserting any columns to the store or table.
        /// </remarks>
        private void UpgradeDatabase()
        {
            this.CheckDisposed();
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();
                // Both timestamp columns are added when CreateTime is missing, keeping them in a
                // fixed order for positional reads.
                if (!this.CheckIfColumnExists("AuthInfo", "CreateTime"))
                {
                    using (var unitOfWork = BeginTransaction(sqlAuthStoreDb))
                    using (var command = unitOfWork.Connection.CreateCommand())
                    { 
                        // SQLite cannot add a column with a non-constant default such as
                        // CURRENT_TIMESTAMP, so upgraded tables get these columns with no default.
                        command.CommandText = @"ALTER TABLE [AuthInfo]  ADD COLUMN CreateTime TIMESTAMP";
                        command.Connection = sqlAuthStoreDb;
                        command.Transaction = unitOfWork;
                        command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }

                    using (var unitOfWork = BeginTransaction(sqlAuthStoreDb))
                    using (var command = unitOfWork.Connection.CreateCommand())
                    {
                        command.CommandText = @"ALTER TABLE [AuthInfo]  ADD COLUMN [UpdateTime] TIMESTAMP";
                        command.Connection = sqlAuthStoreDb;
                        command.Transaction = unitOfWork;
                        command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }
                // Token must be added before ExpiresOn so that they sit at positions 7 and 8 on
                // upgraded tables.
                if (!this.CheckIfColumnExists("AuthInfo", "Token"))
                {
                    using (var unitOfWork = BeginTransaction(sqlAuthStoreDb))
                    using (var command = unitOfWork.Connection.CreateCommand())
                    {
                        command.CommandText = @"ALTER TABLE [AuthInfo]  ADD COLUMN [Token] BLOB";
                        command.Connection = sqlAuthStoreDb;
                        command.Transaction = unitOfWork;
                        command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }
                if (!this.CheckIfColumnExists("AuthInfo", "ExpiresOn"))
                {
                    using (var unitOfWork = BeginTransaction(sqlAuthStoreDb))
                    using (var command = unitOfWork.Connection.CreateCommand())
                    {
                        command.CommandText = @"ALTER TABLE [AuthInfo]  ADD COLUMN [ExpiresOn] TIMESTAMP";
                        command.Connection = sqlAuthStoreDb;
                        command.Transaction = unitOfWork;
                        command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }

                sqlAuthStoreDb.Close();
            }
        }

        /// <summary>
        /// Checks if column exists.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>True or False</returns>
        private bool CheckIfColumnExists(string tableName, string columnName)
        {
            this.CheckDisposed();
            using (var sqlAuthStoreDb = this.CheckDatabaseConnection())
            {
                sqlAuthStoreDb.Open();
                using (var unitOfWork = BeginTransaction(sqlAuthStoreDb))
                using (var command = unitOfWork.Connection.CreateCommand())
                {
                    command.CommandText = string.Format("PRAGMA table_info({0})", tableName);
                    using (var reader = command.ExecuteReader())
                    {
                        var nameIndex = reader.GetOrdinal("name");
                        while (reader.Read())
                        {
                            var currentColumnName = reader.GetString(nameIndex);
                            // The match is case-sensitive, so a name must match exactly as it was
                            // created.
                            if (currentColumnName.Equals(columnName))
                            {
                                return true;
                            }
                        }
                    }
                    unitOfWork.Commit();
                }
                sqlAuthStoreDb.Close();
            }
            return false;
        }
        /// <summary>
        /// Resolves the one drive and admin location.
        /// </summary>
        /// <param name="originalPath">The original path.</param>
        /// <returns>Original path</returns>
        /// <remarks>
        /// Personal (OneDrive) locations ending in "-my.sharepoint.com" and admin locations ending in "-admin.sharepoint.com"
        /// are mapped to the plain ".sharepoint.com" location, so that they share the credentials of the main site.
        /// </remarks>
        private string ResolveOneDriveAndAdminLocation(string originalPath)
        {
            // This removes the "-my" complex from the location path
            if (!string.IsNullOrEmpty(originalPath))
            {
                originalPath = originalPath.Replace("-my.sharepoint.com", ".sharepoint.com");
                originalPath = originalPath.Replace("-admin.sharepoint.com", ".sharepoint.com");
            }
            return originalPath;
        }

        #endregion PRIVATE_METHODS
    }
}
