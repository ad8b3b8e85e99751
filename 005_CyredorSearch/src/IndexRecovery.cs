using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.ExceptionServices;

namespace Cyredor.Search
{
	/// <summary>
	/// Base implementation for using Lucene.NET indexes to rebuild the index/sqlite database
	/// from the backup folder.
	/// </summary>
	public abstract class IndexRecovery : AbstractRunnable, IDisposable
	{
		/// <summary>
		/// Holds the index database.
		/// </summary>
		private Index m_indexData;

		/// <summary>
		/// The unicode encoder/decoder
		/// </summary>
		private System.Text.UnicodeEncoding m_unicode;

		/// <summary>
		/// The SHA1 algorithm
		/// </summary>
		private SHA1 m_sha;

		/// <summary>
		/// The list of pre-hashed objects found for a run
		/// </summary>
		private Dictionary<string, string> m_preHashed = new Dictionary<string, string>();

		/// <summary>
		/// Whether this instance has been disposed.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="IndexRecovery"/> class.
		/// </summary>
		/// <param name="indexData">The index data.</param>
		protected IndexRecovery(Index indexData)
		{
			m_indexData = indexData;
			m_unicode = new UnicodeEncoding();
			m_sha = new SHA1CryptoServiceProvider();
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			// Both branches only dispose the managed hash object, so the disposing flag makes no
			// difference.
			if (disposing)
			{
				// Free any other managed objects here.
				DisposeImpl();
			}
			else
			{
				// Free any unmanaged objects here.
				DisposeImpl();
			}
		}

        private void DisposeImpl()
        {
            if (!m_disposed)
			{
				var disposable = m_sha;
				if (disposable != null)
				{
					disposable.Dispose();
				}

				// Set even when m_sha is null, so a later Dispose call does nothing and later
				// members throw ObjectDisposedException.
				m_disposed = true;
			}
		}

		/// <summary>
		/// Releases all resources used by this <see cref="IndexRecovery"/> instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gets the index data.
		/// </summary>
		/// <value>The index data.</value>
		protected Index IndexData
		{
			get
			{
				CheckDisposed();
				return m_indexData;
			}
		}

		/// <summary>
		/// Gets the backup directory.
		/// </summary>
		/// <value>The backup directory.</value>
		protected string BackupDirectory
		{
			get
			{
				CheckDisposed();
                CheckDisposed();
                string data = m_indexData.Location.BackupDirectory;
				GC.KeepAlive(this);
				return data;
			}
		}

		/// <summary>
		/// Generates the hash for a given piece of string data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		protected string GenerateHash(string data)
		{
			CheckDisposed();
			// UTF-16 bytes are hashed, so the same text always yields the same file name across
			// runs.
			byte[] dataHash = m_unicode.GetBytes(data);
			string result = System.Convert.ToBase64String(m_sha.ComputeHash(dataHash));
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Generates the path.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <returns></returns>
		protected string GeneratePath(Metadata document)
		{
			CheckDisposed();
			string extension;
			string path;
			string date;
			string itemName;
			string backupDir = BackupDirectory;

			string protocol = document.Protocol;
			string hashedProtocol = GenerateDirectoryHash(protocol);

			string folderName = document.FolderName;
			string hashedfolderName = GenerateDirectoryHash(folderName);

			itemName = document.ItemName;
			date = document.LastUpdated.ToString(System.Globalization.CultureInfo.InvariantCulture);

			// The timestamp is formatted with the invariant culture, so the same document maps to
			// the same file on any machine locale. Changing this format orphans existing backup
			// files.
			path = GenerateFileNameHash(date + itemName);
			extension = @".csv";
			// Layout: backup/hash(protocol)/hash(folder)/hash(date+name).csv, each part a
			// 28-character Base64 SHA1 value.
			string result =  backupDir + System.IO.Path.DirectorySeparatorChar + hashedProtocol + System.IO.Path.DirectorySeparatorChar + hashedfolderName + System.IO.Path.DirectorySeparatorChar + path + extension;
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Generates the file name hash.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		protected string GenerateFileNameHash(string data)
		{
			CheckDisposed();
			string oldChar = @"/";
			string newChar = @"_";
			// Base64 can contain '/', which would split the name into folders, so it is swapped
			// for '_'. '+' and '=' stay and are valid in file names.
			string result = GenerateHash(data).Replace(oldChar, newChar);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Generates the directory hash.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		protected string GenerateDirectoryHash(string data)
		{
			string result = null;

			CheckDisposed();
			result = null;
			// Protocols and folders repeat across documents, so their hashes are memoized for the
			// life of the instance. The lookup is case-sensitive, and a null value throws.
			if (!m_preHashed.TryGetValue(data, out result))
			{
				result = GenerateFileNameHash(data);
				m_preHashed.Add(data, result);
			}

			GC.KeepAlive(this);
			return result;
		}

        private void CheckDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            GC.KeepAlive(this);
        }
    }
}
