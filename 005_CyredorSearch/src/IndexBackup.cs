/*
 * Exports the whole index to CSV files during a run driven by the IndexRecovery base class.
 * OnBeginWork creates a QueryAllDocumentsRunner over the index and subscribes ProcessHit, Work
 * executes it, each hit goes to Save, which writes one CSV file per document at the path from
 * GeneratePath, and OnEndWork disposes the runner. Dispose also releases the runner and sets
 * m_disposed, after which the members that call CheckDisposed throw ObjectDisposedException.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using Cyredor.Search.Export;
using ValvaRo.Search;


namespace Cyredor.Search
{
	public sealed class IndexBackup : IndexRecovery
	{
		private QueryAllDocumentsRunner m_runner;
		private Boolean m_disposed;

		public IndexBackup(Index indexData)
		: base(indexData)
		{
		}

		private void ReleaseRunner()
		{
				if (!m_disposed)
				{
						QueryAllDocumentsRunner runner = m_runner;
						if (runner != null)
						{
								runner.Dispose();
						}
						// Set even when no runner exists, so a second release does nothing.
						m_disposed = true;
				}
		}

		protected override String ThreadName
		{
				get
				{
						CheckDisposed();
						return "IndexBackupThread";
				}
		}

		protected sealed override void OnBeginWork()
		{
			CheckDisposed();
			base.OnBeginWork();
			m_runner = new QueryAllDocumentsRunner(IndexData);
			m_runner.ProcessHit += ProcessHit;
			GC.KeepAlive(this);
		}

		protected sealed override void OnEndWork()
		{
			CheckDisposed();
			try
			{
				QueryAllDocumentsRunner runner = m_runner;
				if (runner != null)
				{
						runner.Dispose();
				}
				// Cleared after disposal so that a later Dispose does not dispose the same runner
				// again.
				m_runner = null;
			}
			finally
			{
				base.OnEndWork();
			}
		}

		protected sealed override void Work()
		{
			CheckDisposed();
			m_runner.Execute();
			GC.KeepAlive(this);
		}

		private void Save(Metadata document)
		{
			CheckDisposed();
			String path = GeneratePath(document);
			// An existing file at the generated path is neither overwritten nor exported again.
			if (!File.Exists(path))
			{
				String directory = Path.GetDirectoryName(path);
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				CsvExporter.Export(path, IndexData, document, CompatibilityType.Access);
			}
			GC.KeepAlive(this);
		}

		private void ProcessHit(object sender, DocumentEventArgs e)
		{
			CheckDisposed();
			if (Finish)
			{
				((IStoppable) sender).Stop();
			}
			// Stop is only requested, so the hit in hand is still saved.
			Save(e.Item);
			GC.KeepAlive(this);
		}

		private void CheckDisposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected sealed override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				try
				{
						ReleaseRunner();
				}
				finally
				{
						base.Dispose(true);
				}
			}
			else
			{
				try
				{
						ReleaseRunner();
				}
				finally
				{
						base.Dispose(false);
				}
			}
		}
	}
}
