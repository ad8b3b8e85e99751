namespace Pellenex.UserInterface
{
	/// <summary>
	/// Specifies the type of message box to display.
	/// </summary>
	public enum MessageBoxType
	{
		/// <summary>
		/// Adds an error graphic to a message box.
		/// </summary>
		Error,

		/// <summary>
		/// Adds a confimation graphic to a message box.
		/// </summary>
		Confirmation
	}
}
