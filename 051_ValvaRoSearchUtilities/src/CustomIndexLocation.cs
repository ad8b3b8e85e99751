/*
 * Supplies an index location rooted at a directory the caller gives, which the constructor
 * requires to be non-empty.
 */
using System;

namespace ValvaRo.Search.Utilities
{
	public class CustomIndexLocation : IndexLocation
	{
		public CustomIndexLocation(string rootDirectory)
		{
			if (string.IsNullOrEmpty(rootDirectory))
			{
				throw new ArgumentException("rootDirectory");
			}
			this.rootDirectory = rootDirectory;
		}

		protected override string BuildRootDirectory()
		{
			// Falls back to the base directory only while the field is still unset, as it would be
			// before the constructor body runs.
			if (!string.IsNullOrEmpty(rootDirectory))
				return this.rootDirectory;
			return base.BuildRootDirectory();
		}

		readonly string rootDirectory;
	}

}
