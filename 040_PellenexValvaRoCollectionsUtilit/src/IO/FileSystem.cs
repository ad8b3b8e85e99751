namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	/// <summary>
	/// Status of a collection file on a local or network folder.
	/// </summary>
	public static class FileSystem
	{
		/// <summary>
		/// ReadWrite, ReadOnly or Denied for an existing file; Missing, Location, Offline or Unknown
		/// for one that is not there.
		/// </summary>
		public static CollectionStatus CheckFileAvailable(string path)
		{
			return FileAccessibility.GetFileAccessMode(path);
		}
	}
}
