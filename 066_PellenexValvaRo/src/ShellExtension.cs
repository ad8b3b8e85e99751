namespace Pellenex.ValvaRo.ShellExtension
{
	/// <summary>
	/// Sealed, with only a private constructor, so outside code cannot instantiate it.
	/// </summary>
	public sealed class ShellExtension
	{
		// To suppress the default (implicitly-defined)
		// public parameterless constructor
		private ShellExtension()
		{
		}
	}
}
