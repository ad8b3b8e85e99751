/*
 * Holds the settings of one filing run. A new request copies rather than moves and has an empty
 * root directory; the descent and delete types keep their enum defaults.
 */
namespace Pellenex.ValvaRo.Filing
{
	public class FolderFilingRequest
	{
		public FolderFilingRequest(string filingFolder)
		{
			this.FolderNames = filingFolder;
			this.FilingType = FolderFilingType.Copy;
			this.RootDirectory = string.Empty;
		}

		public string FolderNames { get; set; }

		public FolderFilingType FilingType { get; set; }

		public FolderDescentType InputDescentType { get; set; }

		public FolderDescentType OutputDescentType { get; set; }

		public RowDeleteType RowDeleteType { get; set; }

		public string RootDirectory { get; set; }
	}
}
