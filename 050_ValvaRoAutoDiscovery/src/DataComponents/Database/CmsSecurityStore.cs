/*
 * Loads permission data into the PostgreSQL cms_security schema. It finds or creates a data source
 * row, then streams users, groups, access lists and locations from in-memory caches into the
 * import_* tables with binary COPY. It also calls stored procedures that clear those tables,
 * populate from them and fill the recursed group table. The class keeps only a connection string
 * built once from Globals.Settings, and each method opens and disposes its own connections, so no
 * connection outlives a call. Rows in the import tables are linked by data_source_id, by an
 * external id stored as text and by a CmsGroupType code.
 */
using ValvaRo.AutoDiscovery.Implementations.ProjectWise;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace ValvaRo.AutoDiscovery.DataComponents.Database
{
    /// <summary>
    /// Holds no database resource between calls, so disposing an instance releases nothing beyond
    /// recording a flag.
    /// </summary>
    internal class CmsSecurityStore : IDisposable
    {
        #region Fields

        /// <summary>
        /// Set only by Dispose(true) and read only by CheckDisposed.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// The connection string to connect to the Content Security Store database.
        /// </summary>
        private readonly string _securityStoreConnectionString = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Construct a CmsSecurityStore object, setting up the connection string to the Content Security Store database.
        /// </summary>
        public CmsSecurityStore()
        {
            // Built once from Globals.Settings.CmsDatabase in Npgsql keyword form, so later
            // changes to those settings don't reach an existing instance. Timeout bounds opening a
            // connection and Command Timeout bounds each command, both in seconds as Npgsql reads
            // them.
            _securityStoreConnectionString = $"Host={Globals.Settings.CmsDatabase.Host};Username={Globals.Settings.CmsDatabase.Username};Password={Globals.Settings.CmsDatabase.Password};Database={Globals.Settings.CmsDatabase.Database};Keepalive={Globals.Settings.CmsDatabase.KeepAlive};Timeout={Globals.Settings.CmsDatabase.Timeout};Command Timeout={Globals.Settings.CmsDatabase.CommandTimeout}";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// There is no finalizer or unmanaged handle here; the chain of calls only marks the
        /// instance as disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Only the first call with disposing true changes anything, and repeat calls or calls with
        /// false are no-ops. There are no connections to close, because each method closes its own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
                _disposed = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Throws ObjectDisposedException naming the runtime type once Dispose has run.
        /// </summary>
        private void CheckDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        /// <summary>
        /// Returns the id of the data source whose name matches dataSourceName, inserting a new row
        /// when none matches. Both commands run on the caller's already open connection, so no COPY
        /// may be in progress on it. For example, a cache named "Prod" finds an existing row named
        /// "PROD", while an unknown name is inserted exactly as given and its generated id is
        /// returned.
        /// </summary>
        private int? GetDataSourceId(string dataSourceName, NpgsqlConnection connection)
        {
            int? dataSourceId = null;

            // ILIKE compares without regard to case, and any % or _ inside the name act as pattern
            // wildcards. ExecuteScalar yields the first column of the first matching row, or null
            // when no row matches, and the int? cast keeps that null.
            using (NpgsqlCommand cmd = new NpgsqlCommand(@"
                    SELECT data_source_id
                    FROM cms_security.data_source
                    WHERE name ILIKE @dataSourceName", connection))
            {
                cmd.Parameters.AddWithValue(@"dataSourceName", dataSourceName);
                dataSourceId = (int?)cmd.ExecuteScalar();
            }

            // Reached only when no name matched; the new row's protocol_id is always
            // CmsProtocol.ProjectWise (3).
            if (!dataSourceId.HasValue)
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(@"
                        INSERT INTO cms_security.data_source (name, protocol_id)
                        VALUES (@name, @protocolId)
                        RETURNING data_source_id", connection))
                {
                    cmd.Parameters.AddWithValue(@"name", dataSourceName);
                    cmd.Parameters.AddWithValue(@"protocolId", (int)CmsProtocol.ProjectWise);
                    dataSourceId = (int?)cmd.ExecuteScalar();
                }
            }

            return dataSourceId;
        }

        /// <summary>
        /// Makes sure a data source row and its Everyone group row both exist. It returns false if
        /// either id comes back null and true otherwise. The data source steps repeat the
        /// GetDataSourceId lookup inline on the same connection.
        /// </summary>
        public bool ExecutePerDataSourceQueries(string dataSource)
        {
            using (var conn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                conn.Open();

                #region Data Source

                int? dataSourceId = null;
                using (NpgsqlCommand cmd = new NpgsqlCommand(@"
                    SELECT data_source_id
                    FROM cms_security.data_source
                    WHERE name ILIKE @dataSourceName", conn))
                {
                    cmd.Parameters.AddWithValue(@"dataSourceName", dataSource);
                    dataSourceId = (int?)cmd.ExecuteScalar();
                }

                if (!dataSourceId.HasValue)
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand(@"
                        INSERT INTO cms_security.data_source (name, protocol_id)
                        VALUES (@name, @protocolId)
                        RETURNING data_source_id", conn))
                    {
                        cmd.Parameters.AddWithValue(@"name", dataSource);
                        cmd.Parameters.AddWithValue(@"protocolId", (int)CmsProtocol.ProjectWise);
                        dataSourceId = (int?)cmd.ExecuteScalar();
                    }
                }

                // The Everyone lookup below needs a real data source id, so the method stops here
                // if neither the select nor the insert produced one.
                if (!dataSourceId.HasValue)
                    return false;

                #endregion

                #region Everyone group check

                // The Everyone group is looked up by type code 3 and data source id, and is
                // inserted only when absent, so repeated runs don't add a second one through this
                // path.
                int? everyoneGroupId = null;
                using (NpgsqlCommand cmd = new NpgsqlCommand(@"
                    SELECT group_id
                    FROM cms_security.group
                    WHERE group_type_id=@groupTypeId AND data_source_id=@dataSourceId", conn))
                {
                    cmd.Parameters.AddWithValue(@"groupTypeId", (int)CmsGroupType.Everyone);
                    cmd.Parameters.AddWithValue(@"dataSourceId", dataSourceId);
                    everyoneGroupId = (int?)cmd.ExecuteScalar();
                }

                if (!everyoneGroupId.HasValue)
                {
                    // The literal external_id 'Everyone' with type Everyone is the same pair
                    // UpdateDatabaseFromLocationCache writes as external_group_id and
                    // group_type_id for everyone-access rows, so those rows name this group.
                    using (NpgsqlCommand cmd = new NpgsqlCommand(@"
                        INSERT INTO cms_security.group (data_source_id, external_id, group_type_id)
                        VALUES (@dataSourceId, 'Everyone', @groupTypeId)
                        RETURNING group_id", conn))
                    {
                        cmd.Parameters.AddWithValue(@"dataSourceId", dataSourceId);
                        cmd.Parameters.AddWithValue(@"groupTypeId", (int)CmsGroupType.Everyone);
                        everyoneGroupId = (int?)cmd.ExecuteScalar();
                    }
                }

                if (!everyoneGroupId.HasValue)
                    return false;

                #endregion
            }
            // Reached only after both ids were found or created; the using block has already
            // closed the connection.
            return true;
        }

        /// <summary>
        /// Checks whether the protocol, group_type and protocols_group_types tables each hold at
        /// least three rows, and if any holds fewer, calls populate_cms_security_tables_defaults.
        /// It returns true on every path that doesn't throw, so the result doesn't show whether the
        /// procedure ran.
        /// </summary>
        internal bool CheckAndPopulateTablesDefaults()
        {
            bool defaultsPopulated = false;
            using (var conn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                conn.Open();

                // One round trip evaluates all three counts as a single boolean, and the threshold
                // of three matches the three members each of CmsProtocol and CmsGroupType.
                // Example: 3 protocols, 3 group types and 2 pairings give false, which triggers
                // the procedure.
                using (NpgsqlCommand cmd = new NpgsqlCommand(@"
                        SELECT (
	                        (SELECT COUNT(*) FROM cms_security.protocol) >= 3 
	                        AND
	                        (SELECT COUNT(*) FROM cms_security.group_type) >= 3 
	                        AND
	                        (SELECT COUNT(*) FROM cms_security.protocols_group_types) >= 3
                        ) defaults_populated",conn))
                {
                    defaultsPopulated = (bool)cmd.ExecuteScalar();
                }

                if (!defaultsPopulated)
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand($"CALL cms_security.populate_cms_security_tables_defaults()", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // Set without re-reading the counts; success here means only that the
                    // procedure call didn't throw.
                    defaultsPopulated = true;
                }
            }

            return defaultsPopulated;
        }

        /// <summary>
        /// Opens a connection and asks PostgreSQL whether the connecting user has USAGE on the
        /// cms_security schema. A connection failure throws from Open rather than returning false.
        /// </summary>
        internal bool ValidateDatabaseConnectionAndUsage()
        {
            using (var conn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                conn.Open();

                // PostgreSQL raises an error rather than returning false when the named schema
                // doesn't exist, so false means the schema exists but the privilege is missing.
                using (NpgsqlCommand cmd = new NpgsqlCommand($"SELECT pg_catalog.has_schema_privilege(current_user, 'cms_security', 'USAGE')", conn))
                {
                    return (bool)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Resolves the data source id, which inserts a new data source row when the name is
        /// unknown even though this method only deletes. It then calls
        /// delete_cms_security_import_tables with that id.
        /// </summary>
        internal void DeleteFromImportTables(string dataSource)
        {
            using (var conn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                conn.Open();

                #region Data Source

                int? dataSourceId = GetDataSourceId(dataSource, conn);

                #endregion

                // When no id was obtained, the procedure isn't called and the method does nothing
                // further.
                if (dataSourceId.HasValue)
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand($"CALL cms_security.delete_cms_security_import_tables(@dataSourceId)", conn))
                    {
                        // The explicit Integer type sends the id to PostgreSQL as int4, and Npgsql
                        // accepts the parameter name with its @ prefix.
                        cmd.Parameters.AddWithValue("@dataSourceId", NpgsqlTypes.NpgsqlDbType.Integer, dataSourceId.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the resolved data source id to populate_cms_security_tables_from_import_tables.
        /// The rows UpdateDatabaseFromUserCache and UpdateDatabaseFromLocationCache stream into the
        /// import tables carry the same id, because they resolve the name through the same
        /// GetDataSourceId lookup.
        /// </summary>
        internal void PopulateTablesFromImportTables(string dataSource)
        {
            using (var conn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                conn.Open();

                #region Data Source

                int? dataSourceId = GetDataSourceId(dataSource, conn);

                #endregion

                using (NpgsqlCommand cmd = new NpgsqlCommand($"CALL cms_security.populate_cms_security_tables_from_import_tables(@dataSourceId)", conn))
                {
                    cmd.Parameters.AddWithValue("@dataSourceId", NpgsqlTypes.NpgsqlDbType.Integer, dataSourceId.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Resolves the data source id the same way and passes it to
        /// populate_cms_security_recursed_group_table; no rows are written from C# here.
        /// </summary>
        internal void PopulateRecursedGroupTable(string dataSource)
        {
            using (var conn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                conn.Open();

                #region Data Source

                int? dataSourceId = GetDataSourceId(dataSource, conn);

                #endregion

                using (NpgsqlCommand cmd = new NpgsqlCommand($"CALL cms_security.populate_cms_security_recursed_group_table(@dataSourceId)", conn))
                {
                    cmd.Parameters.AddWithValue("@dataSourceId", NpgsqlTypes.NpgsqlDbType.Integer, dataSourceId.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Streams each cache's users, groups, access lists and their memberships into the import
        /// tables, one cache at a time in list order, and skips caches whose data source id is
        /// null. Each COPY commits on its own Complete, with no enclosing transaction, so caches
        /// finished before an exception stay imported.
        /// </summary>
        internal void UpdateDatabaseFromUserCache(List<UserCache> userCacheList)
        {
            // Three connections are needed because a binary import holds its connection until it
            // is completed or disposed, and the group, membership and nesting imports below are
            // open at the same time.
            using (var usersConn = new NpgsqlConnection(_securityStoreConnectionString))
            using (var groupsConn = new NpgsqlConnection(_securityStoreConnectionString))
            using (var recurseConn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                usersConn.Open();
                groupsConn.Open();
                recurseConn.Open();
                foreach (UserCache userCache in userCacheList)
                {
                    #region Data Source

                    // Looked up on usersConn before any COPY starts for this cache, while that
                    // connection is still free to run ordinary commands.
                    int? dataSourceId = GetDataSourceId(userCache.DataSource, usersConn);

                    #endregion

                    if (dataSourceId.HasValue)
                    {
                        // Each row's Write calls must follow the COPY column list in order and
                        // type: Identity as name, then the data source id, then the user ID as
                        // text, so ID 42 becomes "42".
                        using (var writer =
                         usersConn.BeginBinaryImport(@"
                            COPY cms_security.import_user (name, data_source_id, external_id) FROM STDIN (FORMAT BINARY)"))
                        {
                            foreach (User user in userCache.Users)
                            {
                                writer.StartRow();
                                writer.Write(user.Identity, NpgsqlTypes.NpgsqlDbType.Text);
                                writer.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                writer.Write(user.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                            }
                            // Complete finishes the users COPY and frees usersConn for the group
                            // COPY opened just below; disposing the writer without Complete would
                            // cancel this import.
                            writer.Complete();
                        }

                        // Groups and access lists share import_group and are told apart by
                        // group_type_id, 1 for Group and 2 for AccessList, so the same numeric id
                        // can appear once for each type. Each membership row names its parent by
                        // external id and type.
                        using (var groupsWriter =
                         usersConn.BeginBinaryImport(@"
                            COPY cms_security.import_group (data_source_id, external_id, group_type_id, name) FROM STDIN (FORMAT BINARY)"))
                        using (var groupsUsersWriter =
                         groupsConn.BeginBinaryImport(@"
                            COPY cms_security.import_groups_users (data_source_id, external_group_id, group_type_id, external_user_id) FROM STDIN (FORMAT BINARY)"))
                        using (var groupsGroupsWriter =
                         recurseConn.BeginBinaryImport(@"
                            COPY cms_security.import_groups_groups (data_source_id, external_group_id, group_type_id, external_child_group_id, child_group_type_id) FROM STDIN (FORMAT BINARY)"))
                        {
                            foreach (Group group in userCache.Groups)
                            {
                                groupsWriter.StartRow();
                                groupsWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                groupsWriter.Write(group.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                groupsWriter.Write((int)CmsGroupType.Group, NpgsqlTypes.NpgsqlDbType.Integer);
                                groupsWriter.Write(group.Name, NpgsqlTypes.NpgsqlDbType.Text);
                                // Null or empty member lists add no membership rows. Member ids
                                // are written as text in the same form as the user external_id, so
                                // user 42 is written as "42".
                                if (group.Users != null
                                    && group.Users.Count > 0)
                                {
                                    foreach (int userId in group.Users)
                                    {
                                        groupsUsersWriter.StartRow();
                                        groupsUsersWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsUsersWriter.Write(group.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                        groupsUsersWriter.Write((int)CmsGroupType.Group, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsUsersWriter.Write(userId.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                    }
                                }
                            }

                            // Access lists are written to import_group with type AccessList. Their
                            // member groups and nested access lists go to import_groups_groups,
                            // with the access list as parent.
                            foreach (AccessList accessList in userCache.AccessLists)
                            {
                                groupsWriter.StartRow();
                                groupsWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                groupsWriter.Write(accessList.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                groupsWriter.Write((int)CmsGroupType.AccessList, NpgsqlTypes.NpgsqlDbType.Integer);
                                groupsWriter.Write(accessList.Name, NpgsqlTypes.NpgsqlDbType.Text);
                                if (accessList.Users != null
                                    && accessList.Users.Count > 0)
                                {
                                    foreach (int userId in accessList.Users)
                                    {
                                        groupsUsersWriter.StartRow();
                                        groupsUsersWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsUsersWriter.Write(accessList.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                        groupsUsersWriter.Write((int)CmsGroupType.AccessList, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsUsersWriter.Write(userId.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                    }
                                }
                                // Child groups get child type Group (1), while the nested access
                                // lists below get child type AccessList (2). A child id of 7
                                // written once with each type therefore refers to two different
                                // entities.
                                if (accessList.Groups != null
                                    && accessList.Groups.Count > 0)
                                {
                                    foreach (int groupId in accessList.Groups)
                                    {
                                        groupsGroupsWriter.StartRow();
                                        groupsGroupsWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsGroupsWriter.Write(accessList.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                        groupsGroupsWriter.Write((int)CmsGroupType.AccessList, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsGroupsWriter.Write(groupId.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                        groupsGroupsWriter.Write((int)CmsGroupType.Group, NpgsqlTypes.NpgsqlDbType.Integer);
                                    }
                                }
                                if (accessList.AccessLists != null
                                    && accessList.AccessLists.Count > 0)
                                {
                                    foreach (int accessListId in accessList.AccessLists)
                                    {
                                        groupsGroupsWriter.StartRow();
                                        groupsGroupsWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsGroupsWriter.Write(accessList.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                        groupsGroupsWriter.Write((int)CmsGroupType.AccessList, NpgsqlTypes.NpgsqlDbType.Integer);
                                        groupsGroupsWriter.Write(accessListId.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                        groupsGroupsWriter.Write((int)CmsGroupType.AccessList, NpgsqlTypes.NpgsqlDbType.Integer);
                                    }
                                }
                            }

                            // All three imports are completed only after every group and access
                            // list of this cache has been written. An exception before this point
                            // disposes all three writers unfinished, which cancels them.
                            groupsWriter.Complete();
                            groupsUsersWriter.Complete();
                            groupsGroupsWriter.Complete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams each cache's locations and their folder and document permissions into
        /// import_location, import_locations_users and import_locations_groups, one cache at a
        /// time. Caches without a data source id are skipped, and each COPY commits on its own
        /// Complete.
        /// </summary>
        internal void UpdateDatabaseFromLocationCache(List<LocationCache> locationCacheList)
        {
            // As in the user import, three binary imports are open at once, so each needs its own
            // connection.
            using (var locationsConn = new NpgsqlConnection(_securityStoreConnectionString))
            using (var folderConn = new NpgsqlConnection(_securityStoreConnectionString))
            using (var documentConn = new NpgsqlConnection(_securityStoreConnectionString))
            {
                locationsConn.Open();
                folderConn.Open();
                documentConn.Open();
                foreach (LocationCache locationCache in locationCacheList)
                {
                    #region Data Source

                    // Resolved on locationsConn before any COPY opens on it for this cache.
                    int? dataSourceId = GetDataSourceId(locationCache.DataSource, locationsConn);

                    #endregion

                    if (dataSourceId.HasValue)
                    {
                        // Each row's Write calls must match the order and types of the COPY column
                        // list. User rows and group rows go to separate tables, and the connection
                        // each writer uses doesn't affect what it writes.
                        using (var locationWriter =
                         locationsConn.BeginBinaryImport(@"
                            COPY cms_security.import_location (name, data_source_id, description, external_id) FROM STDIN (FORMAT BINARY)"))
                        using (var locationUserWriter =
                         folderConn.BeginBinaryImport(@"
                            COPY cms_security.import_locations_users (data_source_id, external_location_id, external_user_id, write_access, folder_access, document_access) FROM STDIN (FORMAT BINARY)"))
                        using (var locationGroupWriter =
                        documentConn.BeginBinaryImport(@"
                            COPY cms_security.import_locations_groups (data_source_id, external_location_id, external_group_id, group_type_id, write_access, folder_access, document_access) FROM STDIN (FORMAT BINARY)"))
                        {
                            foreach (var location in locationCache.Locations)
                            {
                                // Every location produces one import_location row: Location as
                                // name, then the data source id, Description and ID.
                                locationWriter.StartRow();
                                locationWriter.Write(location.Location, NpgsqlTypes.NpgsqlDbType.Text);
                                locationWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                locationWriter.Write(location.Description, NpgsqlTypes.NpgsqlDbType.Text);
                                locationWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);

                                // Folder entries put the access mask in folder_access and -1 in
                                // document_access, with write_access always false. For example, a
                                // user with mask 5 gives (id, location, user, false, 5, -1).
                                if (location.FolderSecurity != null)
                                {
                                    if (location.FolderSecurity.Users != null)
                                    {
                                        foreach (var entityAccess in location.FolderSecurity.Users)
                                        {
                                            locationUserWriter.StartRow();
                                            locationUserWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationUserWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                            locationUserWriter.Write(entityAccess.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                            locationUserWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                            locationUserWriter.Write((int)entityAccess.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationUserWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                        }
                                    }
                                    // Group and access list entries share import_locations_groups
                                    // and are told apart by group type code, 1 or 2.
                                    if (location.FolderSecurity.Groups != null)
                                    {
                                        foreach (var entityAccess in location.FolderSecurity.Groups)
                                        {
                                            locationGroupWriter.StartRow();
                                            locationGroupWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write(entityAccess.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write((int)CmsGroupType.Group, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                            locationGroupWriter.Write((int)entityAccess.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                        }
                                    }
                                    if (location.FolderSecurity.AccessLists != null)
                                    {
                                        foreach (var entityAccess in location.FolderSecurity.AccessLists)
                                        {
                                            locationGroupWriter.StartRow();
                                            locationGroupWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write(entityAccess.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write((int)CmsGroupType.AccessList, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                            locationGroupWriter.Write((int)entityAccess.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                        }
                                    }
                                    // Each security block has at most one Everyone entry. It
                                    // becomes a row with external_group_id "Everyone" and type
                                    // Everyone (3), the same pair ExecutePerDataSourceQueries
                                    // creates as a group row.
                                    if (location.FolderSecurity.Everyone != null)
                                    {
                                        locationGroupWriter.StartRow();
                                        locationGroupWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                        locationGroupWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                        locationGroupWriter.Write("Everyone", NpgsqlTypes.NpgsqlDbType.Text);
                                        locationGroupWriter.Write((int)CmsGroupType.Everyone, NpgsqlTypes.NpgsqlDbType.Integer);
                                        locationGroupWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                        locationGroupWriter.Write((int)location.FolderSecurity.Everyone.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                        locationGroupWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                    }
                                }
                                // Document entries mirror the folder ones with the two access
                                // columns swapped: -1 goes in folder_access and the mask in
                                // document_access. For example, a group with mask 9 gives (id,
                                // location, group, 1, false, -1, 9).
                                if (location.DocumentSecurity != null)
                                {
                                    if (location.DocumentSecurity.Users != null)
                                    {
                                        foreach (var entityAccess in location.DocumentSecurity.Users)
                                        {
                                            locationUserWriter.StartRow();
                                            locationUserWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationUserWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                            locationUserWriter.Write(entityAccess.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                            locationUserWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                            locationUserWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationUserWriter.Write((int)entityAccess.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                        }
                                    }
                                    if (location.DocumentSecurity.Groups != null)
                                    {
                                        foreach (var entityAccess in location.DocumentSecurity.Groups)
                                        {
                                            locationGroupWriter.StartRow();
                                            locationGroupWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write(entityAccess.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write((int)CmsGroupType.Group, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                            locationGroupWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write((int)entityAccess.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                        }
                                    }
                                    if (location.DocumentSecurity.AccessLists != null)
                                    {
                                        foreach (var entityAccess in location.DocumentSecurity.AccessLists)
                                        {
                                            locationGroupWriter.StartRow();
                                            locationGroupWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write(entityAccess.ID.ToString(), NpgsqlTypes.NpgsqlDbType.Text);
                                            locationGroupWriter.Write((int)CmsGroupType.AccessList, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                            locationGroupWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                            locationGroupWriter.Write((int)entityAccess.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                        }
                                    }
                                    if (location.DocumentSecurity.Everyone != null)
                                    {
                                        locationGroupWriter.StartRow();
                                        locationGroupWriter.Write(dataSourceId.Value, NpgsqlTypes.NpgsqlDbType.Integer);
                                        locationGroupWriter.Write(location.ID, NpgsqlTypes.NpgsqlDbType.Text);
                                        locationGroupWriter.Write("Everyone", NpgsqlTypes.NpgsqlDbType.Text);
                                        locationGroupWriter.Write((int)CmsGroupType.Everyone, NpgsqlTypes.NpgsqlDbType.Integer);
                                        locationGroupWriter.Write(false, NpgsqlTypes.NpgsqlDbType.Boolean);
                                        locationGroupWriter.Write(-1, NpgsqlTypes.NpgsqlDbType.Integer);
                                        locationGroupWriter.Write((int)location.DocumentSecurity.Everyone.AccessMask, NpgsqlTypes.NpgsqlDbType.Integer);
                                    }
                                }

                            }

                            // The three imports for this cache are completed together, after every
                            // location has been written; an exception earlier cancels all three
                            // through disposal.
                            locationWriter.Complete();
                            locationUserWriter.Complete();
                            locationGroupWriter.Complete();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
