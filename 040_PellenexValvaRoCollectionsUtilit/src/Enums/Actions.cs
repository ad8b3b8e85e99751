namespace Pellenex.ValvaRo.Collections.Utilities.Enums
{
	/// <summary>
	/// Kind of change that undoes an entry: add, remove or modify. An edit or replace is undone by
	/// restoring the old values; a delete by adding the items back.
	/// </summary>
	public enum Actions
	{
		Add,
		Remove,
		Modify,
		Edit = Modify,
		ReplaceCommand = Modify,
		DeleteCommand = Add
	}
}
