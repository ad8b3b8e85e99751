namespace Pellenex.ValvaRo.Collections.Utilities.Enums
{
	/// <summary>
	/// Kind of change made to an item: add, remove or modify.
	/// </summary>
	public enum Actions
	{
		Add,
		Remove,
		Modify
	}
}
