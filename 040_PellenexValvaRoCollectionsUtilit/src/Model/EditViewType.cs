namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
	/// <summary>
	/// Which subset of rows an edit view shows, from all to modified.
	/// </summary>
	public enum EditViewType
	{
		All,
		Selected,
		Missing,
		Duplicate,
		Incomplete,
		NonFileable,
		Modified
	}
}
