namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// Member names are compared as text with stored types, so renaming one changes matching.
	/// The names after Unknown are the ones the dialogs and panels use for the same kinds and share
	/// their values: a collection file on a folder, in SharePoint or in ViewPoint, and the read-only
	/// Qeep (stores database) and auto-discovered (index) collections. A shared value prints as one
	/// of its names, so compare values, or texts that both come from ToString.
	/// </summary>
	public enum CollectionType
	{
		standard,
		qeep,
		sharepoint,
        sharepointcollection,
        viewpointcollection,
        autodiscovery,
		AddIn,
		Unknown,

		standardcollection = standard,
		standardFileCollection = standard,
		LocalAndNetwork = standard,
		FileSystem = standard,
		Staging = standard,
		Qeep = qeep,
		Readonly = qeep,
		StoresDB = qeep,
		SharePoint = sharepointcollection,
		SharePointCollection = sharepointcollection,
		ViewPoint = viewpointcollection,
		AutoFilter = autodiscovery,
		StoresIDX = autodiscovery
	}
}
