/*
 * Subclasses the diagnostics database logger so indexer logs go to one per-user SQLite file and
 * gain four views over today's warnings from PriorityProtocolBuilder. Create builds that file path
 * and hands it, with a 30-second span and a count of 3, to the base constructor. VerifyViews and
 * DropViews each check disposal, let the base class act first and then add or remove the indexer
 * views.
 */
namespace Pellenex.ValvaRo.Indexer.Components
{
    using Pellenex.Diagnostics;
    using System;
    using System.IO;

    /// <summary>
    /// Represents the Indexer diagnostions logger.
    /// </summary>
    public class DatabaseLogger : Pellenex.Diagnostics.DatabaseLogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseLogger" /> class.
        /// </summary>
        /// <param name="databasePath">The database path.</param>
        public DatabaseLogger(string databasePath)
            : base(databasePath, new TimeSpan(0, 0, 30), 3)
        {
        }

        /// <summary>
        /// Creates the default <see cref="DatabaseLogger" />.
        /// </summary>
        /// <param name="companyName">The name of the company.</param>
        /// <param name="productName">The name of the product.</param>
        /// <returns>A new <see cref="T:Pellenex.Diagnostics.DatabaseLogger" /> instance.</returns>
        public static new Pellenex.Diagnostics.DatabaseLogger Create(string companyName, string productName)
        {
            // Whitespace-only names are rejected as well as null, because each one becomes a path
            // segment below.
            if (string.IsNullOrWhiteSpace(companyName))
                throw new ArgumentNullException("companyName");

            if (string.IsNullOrWhiteSpace(productName))
                throw new ArgumentNullException("productName");

            // Path.Combine only joins strings: for names "C" and "P" the result is
            // LocalApplicationData\C\P\Logs\Indexer.s3db, and nothing is created on disk here.
            string dbpath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                companyName,
                productName,
                "Logs",
                "Indexer.s3db"
                );

            // Returns the indexer subclass typed as the base logger, so callers still get the
            // indexer views through the overrides.
            return new Components.DatabaseLogger(dbpath);
        }

        /// <summary>
        /// Creates the Indexer-specific database views here for compatibility with the
        /// Indexer's interface.
        /// </summary>
        protected override void VerifyViews()
        {
            CheckDisposed();
            // CREATE VIEW IF NOT EXISTS leaves an existing view untouched, so an edited view
            // definition takes effect only after DropViews has removed the old one.
            base.VerifyViews();

            // "Today" means after the start of the current UTC day, because SQLite's 'now' is in
            // UTC.
            string sqlTodaysPathsTooLong =
                @"CREATE VIEW IF NOT EXISTS [TodaysPathsTooLong] AS
	SELECT DISTINCT(Data) FROM [Messages]
		WHERE [Context] = 'Pellenex.ValvaRo.Indexer.Components.PriorityProtocolBuilder'
		AND [ReportLevel] = 'Warning'
        AND [Message] LIKE 'Exception:%contains an incorrect path.'
		AND [Time] > date('now','start of day')
        ORDER BY [Data] ASC";
            this.ExecuteSimpleSqlCommand(sqlTodaysPathsTooLong);

            string sqlTodaysAccessDeniedMessages =
                @"CREATE VIEW IF NOT EXISTS [TodaysMessagesAccessDenied] AS
	SELECT DISTINCT(Data) FROM [Messages]
		WHERE [Context] = 'Pellenex.ValvaRo.Indexer.Components.PriorityProtocolBuilder'
		AND [ReportLevel] = 'Warning'
		AND (
		    [Message] LIKE 'Exception: Error=Access to%was denied.'
			OR [Message] LIKE 'Exception: Error=Access is denied%'
		)
		AND [Time] > date('now','start of day')
        ORDER BY [Data] ASC";
            this.ExecuteSimpleSqlCommand(sqlTodaysAccessDeniedMessages);

            // Matches either of the two previous views' message patterns.
            string sqlTodaysUnreadableMessages =
                @"CREATE VIEW IF NOT EXISTS [TodaysUnreadableMessages] AS
	SELECT DISTINCT(Data) FROM [Messages]
		WHERE [Context] = 'Pellenex.ValvaRo.Indexer.Components.PriorityProtocolBuilder'
		AND [ReportLevel] = 'Warning'
		AND (
		    [Message] LIKE 'Exception: Error=Access to%was denied.'
			OR [Message] LIKE 'Exception: Error=Access is denied%'
            OR [Message] LIKE 'Exception:%contains an incorrect path.'
		)
		AND [Time] > date('now','start of day')
        ORDER BY [Data] ASC";
            this.ExecuteSimpleSqlCommand(sqlTodaysUnreadableMessages);

            // The complement of the unreadable view within the same context and level; a row whose
            // Message is NULL fails every LIKE and NOT LIKE test, so it appears in none of the
            // four views.
            string sqlTodaysCorruptMessages =
                @"CREATE VIEW IF NOT EXISTS [TodaysCorruptMessages] AS
	SELECT DISTINCT(Data) FROM [Messages]
		WHERE [Context] = 'Pellenex.ValvaRo.Indexer.Components.PriorityProtocolBuilder'
		AND [ReportLevel] = 'Warning'
		AND (
		    [Message] NOT LIKE 'Exception: Error=Access to%was denied.'
			AND [Message] NOT LIKE 'Exception: Error=Access is denied%'
            AND [Message] NOT LIKE 'Exception:%contains an incorrect path.'
		)
		AND [Time] > date('now','start of day')
        ORDER BY [Data] ASC";
            this.ExecuteSimpleSqlCommand(sqlTodaysCorruptMessages);
        }

        /// <summary>
        /// Drops the database views here.
        /// </summary>
        protected override void DropViews()
        {
            CheckDisposed();
            base.DropViews();

            // Views are dropped in reverse order of creation, and IF EXISTS lets this run when
            // they are already absent.
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [TodaysCorruptMessages]");
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [TodaysUnreadableMessages]");
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [TodaysMessagesAccessDenied]");
            this.ExecuteSimpleSqlCommand("DROP VIEW IF EXISTS [TodaysPathsTooLong]");
        }
    }
}
