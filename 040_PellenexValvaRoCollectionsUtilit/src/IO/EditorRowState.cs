namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	/// <summary>
	/// Whether an editor row was added, deleted, modified or left unchanged. New and Update are
	/// other names of Added and Modified; rows hold the name ToString gives.
	/// </summary>
	public enum EditorRowState
	{
		Added,
		Deleted,
		Modified,
		Unchanged,
		New = Added,
		Update = Modified
	}
}
