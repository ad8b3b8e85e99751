using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyredor.Search;
using ValvaRo.Search;
using Pellenex.Diagnostics;

namespace MmSearch
{
    /// <summary>
    /// Ensures that index is seeded with all available filters.
    /// </summary>
    internal class FilterSeeder : IReporter
    {
        /// <summary>
        /// Index against which queries are executed.
        /// </summary>
        private Index index;
        /// <summary>
        /// Indexed locations taken from the location manager.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ValvaRo.Search.Location> locations;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterSeeder"/> class with the specified
        /// location manager and index.
        /// </summary>
        internal FilterSeeder(SearchLocationManager locationsManager, Index index)
        {
            this.index = index;
            locations = locationsManager.IndexedLocations;
        }

        /// <summary>
        /// Indicates a report event should be published.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Gets an enumeration of start dates to use in search.
        /// </summary>
        private IEnumerable<string> StartDates
        {
            get
            {
                // Only one start date is yielded, so each seed builds exactly one query and one
                // runner.
                yield return "minimum";
            }
        }
        /// <summary>
        /// Gets an enumeration of <see cref="QueryBuilder"/>.
        /// </summary>
        private IEnumerable<QueryBuilder> QueryBuilders
        {
            get
            {
                string endDate = "maximum";
                // All builders from one enumeration share this single QueryEventArgs instance.
                QueryEventArgs query = new QueryEventArgs();
                foreach (string startDate in StartDates)
                {
                    yield return new QueryBuilder(locations, query, startDate, endDate);
                }
            }
        }

        /// <summary>
        /// Gets an enumeration of <see cref="QueryRunner"/>.
        /// </summary>
        private IEnumerable<Cyredor.Search.QueryRunner> QueryRunners
        {
            get
            {
                // Lazy: each enumeration of QueryRunners creates fresh builders and runners.
                foreach (QueryBuilder queryBuilder in QueryBuilders)
                {
                    yield return new Cyredor.Search.QueryRunner(index, queryBuilder);
                }
            }
        }

        /// <summary>
        /// Seeds index with all available filters.
        /// </summary>
        public void Seed()
        {
            // This token is never cancelled, so every runner is executed.
            using (CancellationTokenSource source = new CancellationTokenSource())
            {
               this.Seed(source.Token);
            }
        }

        /// <summary>
        /// Seeds index with all available filters, while providing the ability to cancel.
        /// </summary>
        public void Seed(CancellationToken cancellationToken)
        {
            // Each runner is disposed after its turn, even when cancellation skips it. The token
            // is checked only before a runner starts, never during Execute.
            foreach (Cyredor.Search.QueryRunner queryRunner in this.QueryRunners)
            {
                using (queryRunner)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        this.Seed(queryRunner);
                    }
                }
            }
        }

        /// <summary>
        /// Invokes <see cref="FilterSeeder.Announce"/>.
        /// </summary>
        /// <param name="message">The event message.</param>
        private void OnAnnounce(Report message)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler<ReportEventArgs> announce = this.Announce;
            if (announce != null)
            {
                announce(this, new ReportEventArgs(message));
            }
        }

        /// <summary>
        /// Handlers are not detached. The runner is disposed right after Execute by the caller.
        /// </summary>
        private void Seed(Cyredor.Search.QueryRunner queryRunner)
        {
            queryRunner.Announce += this.QueryRunner_Announce;
            queryRunner.Error += this.QueryRunner_Error;
            queryRunner.BeginProcessingResults += this.Query_OnBeginProcessingResults;
            queryRunner.Execute();
        }

        private void QueryRunner_Error(object sender, Cyredor.Search.ExceptionEventArgs e)
        {
            // Only the exception message is reported, always at Severe level.
            string exceptionName = e.Exception.Message;
            this.OnAnnounce(new Pellenex.Diagnostics.Report(Pellenex.Diagnostics.ReportLevelType.Severe, this, exceptionName));
        }

        private void QueryRunner_Announce(object sender, Pellenex.Diagnostics.ReportEventArgs e)
        {
            this.OnAnnounce(e.Message);
        }

        /// <summary>
        /// Stops the runner as soon as results begin processing, so seeding runs the query but
        /// never consumes its results. The sender must implement IStoppable or the cast throws.
        /// </summary>
        private void Query_OnBeginProcessingResults(object sender, Cyredor.Search.ProcessResultsEventArgs e)
        {
            Cyredor.Search.IStoppable runner = (Cyredor.Search.IStoppable)sender;
            runner.Stop();
        }
    }

}
