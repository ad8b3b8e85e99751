namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// Member names are compared as text with stored types, so renaming one changes matching.
	/// </summary>
	public enum CollectionType
	{
		standard,
		qeep,
		sharepoint,
        sharepointcollection,
        viewpointcollection,
        autodiscovery
	}
}
