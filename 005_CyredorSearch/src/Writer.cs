using System;
using System.Globalization;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace Cyredor.Search
{
	//
	// Provides support for modifying a Lucene index
	public sealed class Writer: IDisposable
	{
		//
		// Initializes a new instance of the Writer class
		//
		// Parameters:
		//	indexLocation:
		//		Provides location information related to the Lucene index
		//
		//	analyzer:
		//		Algorithm used to index
		public Writer(IndexLocation indexLocation, Analyzer analyzer)
		{
			m_analyzer = analyzer;
			m_dirtyLock = new object();
			// Opening the writer clears any existing lock, so only one Writer should use a
			// directory at a time.
			m_indexWriter = Create(indexLocation.IndexDirectory, m_analyzer);
		}

		//
		// Indexes a document in a Lucene index
		//
		// Parameters:
		//   document:
		//     Document to index
		public void AddDocument(Document document)
		{
			CheckDisposed();

			// The flag is set only after the add succeeds, so a failed add does not trigger a
			// commit.
			IndexWriter.AddDocument(document);

			lock (m_dirtyLock)
			{
				m_dirty = true;
			}
		}

		//
		// Deletes all documents meeting a give query criteria
		//
		// Parameters:
		//	query:
		//		Criteria for selecting documents to delete
		public void DeleteDocuments(Lucene.Net.Search.Query query)
		{
			CheckDisposed();

			IndexWriter.DeleteDocuments(query);

			lock (m_dirtyLock)
			{
				m_dirty = true; 
			}
		}

		//
		// Flushes committed changes, if changed, to the underlying index
		// Return true, if changes were committed, false otherwise
		public bool Commit()
		{
			CheckDisposed();

			lock (m_dirtyLock)
			{
				if (m_dirty)
				{
					// Checked again under the lock, because the writer may have been disposed
					// while this call waited for the lock.
					CheckDisposed();
					m_indexWriter.Commit();
					m_dirty = false;
					return true;
				}

				return false;
			}
		}

		//
		// Formats an Int32 value to be stored in the index and returned lexicographically with the same value
		//
		// Parameters:
		//   contents:
		//     Value to format
		public static string ToPaddedString(Int32 contents)
		{
			// Padding gives a fixed width of 10 digits; for example, 42 becomes 0000000042.
			// Negative values gain a sign and no longer sort as numbers.
			return string.Format(CultureInfo.InvariantCulture, m_int32Formatter, contents);
		}


		//
		// Formats an Int64 value to be stored in the index and returned lexicographically with the same value
		//
		// Parameters:
		//   contents:
		//     Value to format
		public static string ToPaddedString(Int64 contents)
		{
			return string.Format(CultureInfo.InvariantCulture, m_int64Formatter, contents);
		}

		static Writer()
		{
			// Log10 of Int32.MaxValue, 2147483647, is about 9.33, so the width is 10. For Int64
			// the result is 19.
			int fieldWidth = (int)Math.Log10(Int32.MaxValue) + 1;
			m_int32Formatter = @"{0:d" + fieldWidth + @"}";

			fieldWidth = (int)Math.Log10(Int64.MaxValue) + 1;
			m_int64Formatter = @"{0:d" + fieldWidth + @"}";
		}

		//
		// Provides access to a Lucene.Net.Index.IndexWriter instance
		//
		// Exception: ObjectDisposedException
		private IndexWriter IndexWriter
		{
			get
			{
				CheckDisposed();
				return m_indexWriter;
			}
		}

		//
		// Opens a Lucene index writer on the specified directory
		//
		// Parameters:
		//	indexDirectory:
		//		Directory where the index resides
		//
		//	analyzer:
		//		Algorithm used to index
		private static IndexWriter Create(string indexDirectory, Analyzer analyzer)
		{
			var indexDir = FSDirectory.Open(new System.IO.DirectoryInfo(indexDirectory));
			if (IndexWriter.IsLocked(indexDir))
			{
				// A stale lock left by a crashed process would otherwise make the IndexWriter
				// constructor fail.
				IndexWriter.Unlock(indexDir);
			}
			// A lower merge factor than the default keeps fewer segments, so searches are faster
			// but merges happen more often.
			var indexWriter = new IndexWriter(
				indexDir,
				new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)
				{
					MergePolicy = new LogByteSizeMergePolicy { MergeFactor = 5 }
				});

			// Opening the writer creates a missing index, so readers can open it before the first
			// document is committed.
			indexWriter.Commit();

			return indexWriter;
		}

		//
		// Helper method for verifying the c'tor was called and no Dispose method was as CheckDisposed
		//
		// Exceptions: ObjectDisposedException
		private void CheckDisposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		//
		// Releases the index writer when the instance is disposed
		private void Destruct()
		{
			ReleaseIndexWriter();
		}

		//
		// Closes the index writer, if not already done
		private void ReleaseIndexWriter()
		{
			// The disposed flag makes release happen only once, even if Dispose is called
			// repeatedly.
			if (!m_disposed)
			{
				if (m_indexWriter != null)
				{
					m_indexWriter.Dispose();
				}
				m_disposed = true;
			}
		}

		//
		// Provides Dispose methods for cleaning up unmanaged resources held by an instance of this
		// class
		//
		// Parameters:
		//   disposing:
		//     True when called from Dispose(), false when called during finalization
		[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Destruct();
			}
			else
			{
				ReleaseIndexWriter();
			}
		}

		//
		// Closes the underlying index writer
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//
		// Format string for padded Int64 values
		private static string m_int64Formatter;

		//
		// Format string for padded Int32 values
		private static string m_int32Formatter;

		//
		// Algorithm used to index
		private Analyzer m_analyzer;

		//
		// Lucene index writer
		private IndexWriter m_indexWriter;

		//
		// Whether there are changes not yet committed
		private bool m_dirty;

		//
		// Guards access to the dirty flag
		private object m_dirtyLock;

		//
		// Whether the instance has been disposed
		private bool m_disposed;
	}
}
