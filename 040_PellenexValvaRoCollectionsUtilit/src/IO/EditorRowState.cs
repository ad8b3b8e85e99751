namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	/// <summary>
	/// Whether an editor row was added, deleted, modified or left unchanged.
	/// </summary>
	public enum EditorRowState
	{
		Added,
		Deleted,
		Modified,
		Unchanged
	}
}
