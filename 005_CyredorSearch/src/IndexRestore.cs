/*
 * OnBeginWork subscribes FileFound to a FileProtocolScanner built on the index's "File" entry and
 * opens an index writer. Work scans the backup folder through that scanner, and FileFound imports
 * each CSV file it reports as a Metadata document and adds it to the writer. OnEndWork disposes
 * the scanner and then commits and disposes the writer, with the base OnEndWork run last even if
 * that fails.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using Cyredor.Search.Export;
using ValvaRo.Search;


namespace Cyredor.Search
{
	/// <summary>
	/// Restores the index by scanning the backup directory and importing every CSV file found
	/// back into the index, committed when the work ends.
	/// </summary>
	public sealed class IndexRestore : IndexRecovery
	{
		private FileProtocolScanner m_scanner;
		private Writer m_writer;

		public IndexRestore(Index indexData)
		: base(indexData)
		{
		}

		protected override String ThreadName
		{
				get
				{
						return "IndexRestoreThread";
				}
		}

		protected sealed override void OnBeginWork()
		{
			base.OnBeginWork();
			String protocol = "File";
			m_scanner = new FileProtocolScanner(IndexData[protocol]);
			m_scanner.ItemScan += FileFound;
			m_writer = IndexData.BuildIndexWriter();
			GC.KeepAlive(this);
		}

		protected sealed override void OnEndWork()
		{
			try
			{
				IDisposable disposable = m_scanner as IDisposable;
				if (disposable != null)
				{
						disposable.Dispose();
				}
				m_scanner = null;
				// What was imported is committed, even after a stop.
				Writer writer = m_writer;
				// Cleared before the commit, so a failing commit leaves no writer behind for a
				// later call.
				m_writer = null;
				if (writer != null)
				{
						writer.Commit();
						writer.Dispose();
				}
			}
			finally
			{
				base.OnEndWork();
			}
		}

		protected sealed override void Work()
		{
			String protocol, indexKey = "File";
			protocol = "File";
			m_scanner.ScanFolder(new Location(protocol, PathInformation.TrailFolderSeparator(BackupDirectory, IndexData[indexKey]), IndexData[indexKey]));
			GC.KeepAlive(this);
		}

		private void FileFound(object sender, ScannedLocationEventArgs e)
		{
			PathInformation item;
			String path;
			if (Finish)
			{
				((IStoppable) sender).Stop();
			}
			item = e.Item;
			path = item.Path;
			// The ordinal check is case-sensitive, so a file ending in ".CSV" is skipped.
			if (path.EndsWith(".csv", StringComparison.Ordinal))
			{
				Metadata document = CsvImporter.Import(path, IndexData, CompatibilityType.Access);
				m_writer.AddDocument(document.Document);
			}
			GC.KeepAlive(this);
		}
	}
}
