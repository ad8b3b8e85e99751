using System;
using System.IO;
using Cyredor.Search;
using Pellenex.Diagnostics;
using ValvaRo.Synergy;

namespace Pellenex.ValvaRo.Indexer.Components
{
	/// <summary>
	/// Builds Synergy emails for the Indexer.
	/// </summary>

	public class SynergyProtocolBuilder : Cyredor.Search.Mm.SynergyProtocolBuilder, IBuilder, IReporter
	{
		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="indexData">Data about the index configuration.</param>

		public SynergyProtocolBuilder(Cyredor.Search.Index indexData)
			: base(indexData)
		{ }

		/// <summary>
		/// Builds an email from the information passed.
		/// </summary>
		/// <param name="item">The scanned Synergy email.</param>
		/// <returns>The email information that can be indexed.</returns>

		public new Metadata Build(ScannedLocation item)
		{
			// Starts empty so the finally block has nothing to delete if the download never
			// happens.
			string tempEmailFile = string.Empty;

			try
			{
				SynergyLogger.Instance.Log("About to  Build  Synergy email data. Location ", string.Format("{0}", item.NormalisedPath));

				string synergyDocumentName = item.ItemName;
				// The folder name is used as the key for the document-management folder, so a
				// trailing separator is removed to match.
				string synergyFolderName = item.FolderName.TrimEnd('\\');
				string dmsId = item.DocumentId.ToString();

				SynergyManager synergyManager = new SynergyManager(synergyFolderName); // Key = FolderName
				tempEmailFile = synergyManager.GetDownloadedItem(synergyDocumentName, dmsId);

                SynergyLogger.Instance.Profile();

                Metadata synergyMetadata = base.Build(tempEmailFile, item);

                SynergyLogger.Instance.Profile();

                return synergyMetadata;
			}
			finally
			{
				// The downloaded copy is removed whether building succeeds or throws, so temporary
				// files do not pile up.
				if (File.Exists(tempEmailFile)) { File.Delete(tempEmailFile); }
			}
		}
	}
}
