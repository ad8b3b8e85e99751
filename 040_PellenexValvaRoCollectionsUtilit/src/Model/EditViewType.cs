namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
	/// <summary>
	/// Which subset of rows an edit view shows, from all to modified. View and Default show all.
	/// </summary>
	public enum EditViewType
	{
		All,
		Selected,
		Missing,
		Duplicate,
		Incomplete,
		NonFileable,
		Modified,
		View = All,
		Default = All
	}
}
