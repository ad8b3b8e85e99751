using System;
using System.IO;

namespace ValvaRo.SharePoint.SearchUtilities
{
	/// <summary>
	/// Represents a search item.
	/// </summary>
	public class FindInfo
	{
		private string root;
		private string name;
		private string fullName;
		private DateTime lastWriteTimeUtc;
		private long length;

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="directory">Root directory.</param>
		/// <param name="fullName">File name.</param>
		/// <param name="lastWriteTimeUtc">Last write time.</param>
		/// <param name="length">File size.</param>
		public FindInfo(string directory, string fullName, DateTime lastWriteTimeUtc, long length)
		{
			this.root = directory;
			// For search results this is the item URL with the site URL removed, not a local file
			// path.
			this.fullName = fullName; 
			// Callers pass times already converted with ToUniversalTime.
			this.lastWriteTimeUtc = lastWriteTimeUtc;
			// Path.GetFileName splits on '/' as well as '\', so it also returns the last segment
			// of a URL path.
			this.name = Path.GetFileName(fullName);
			this.length = length;
		}

		/// <summary>
		/// Root directory.
		/// </summary>
		public string Root
		{
			get { return root; }
		}

		/// <summary>
		/// File name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Full file name.
		/// </summary>
		public string FullName
		{
			get { return fullName; }
		}

		/// <summary>
		/// Last write time.
		/// </summary>
		public DateTime LastWriteTimeUtc
		{
			get { return lastWriteTimeUtc; }
		}

		/// <summary>
		/// File size.
		/// </summary>
		public long Length
		{
			get { return length; }
		}
	}
}
