namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	/// <summary>
	/// Represents outlook location type.
	/// </summary>
	public enum OutlookLocationType : int
	{
		/// <summary>
		/// Represents that the location is outlook EntryId.
		/// </summary>
		EntryId,

		/// <summary>
		/// Represents that the location is path of the folder.
		/// </summary>
		Path,

		/// <summary>
		/// Represents that the location type is not known.
		/// </summary>
		Unknown
	}
}
