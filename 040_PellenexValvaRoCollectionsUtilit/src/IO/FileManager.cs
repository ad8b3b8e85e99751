/*
 * Base class keeping the file name given at construction for subclasses.
 */
namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	public abstract class FileManager
	{
		protected FileManager(string fileName)
		{
			FileName = fileName;
		}

		protected string FileName
		{
			get;
			private set;
		}
	}
}
