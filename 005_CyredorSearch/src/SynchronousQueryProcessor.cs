using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cyredor.Search
{
	/// <summary>
	/// Class to do the filtering of a DB index search
	/// </summary>
	public sealed class SynchronousQueryProcessor
	{
		/// <summary>
		/// The processor being used to conduct the search.
		/// </summary>
		private QueryProcessor m_processor;

		/// <summary>
		/// The list of results.
		/// </summary>
		private List<Metadata> m_results;

		/// <summary>
		/// Initializes a new instance of the <see cref="SynchronousQueryProcessor"/> class.
		/// </summary>
		/// <param name="processor">The processor.</param>
		public SynchronousQueryProcessor(QueryProcessor processor)
		{
			m_processor = processor;
			m_results = new List<Metadata>();

			// Handlers are attached at construction, so the results from every Execute call go
			// into the same list.
			m_processor.BeginProcessingResults += Begin;
			m_processor.ProcessHit += Hit;

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public void Execute()
		{
			m_processor.Execute();
			GC.KeepAlive(this);
		}
		
		/// <summary>
		/// Gets the results.
		/// </summary>
		/// <value>The results.</value>
		public ReadOnlyCollection<Metadata> Results
		{
			get
			{
				ReadOnlyCollection<Metadata> result = m_results.AsReadOnly();
				GC.KeepAlive(this);
				return result;
			}
		}

		/// <summary>
		/// Begins the specified sender.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Cyredor.Search.ProcessResultsEventArgs"/> instance containing the event data.</param>
		private void Begin(object sender, ProcessResultsEventArgs e)
		{
			// Pre-sizes the list to the reported total so adding hits does not keep reallocating.
			// The new hits are added after the items already collected.
			m_results.Capacity = m_results.Count + e.TotalHits;
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Hits the specified sender.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Cyredor.Search.DocumentEventArgs"/> instance containing the event data.</param>
		private void Hit(object sender, DocumentEventArgs e)
		{
			m_results.Add(e.Item);
			GC.KeepAlive(this);
		}
	}
}
