namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// Base of the collections view models and locations: raises PropertyChanged by name.
	/// </summary>
	public abstract class BindableObject : global::Pellenex.Wpf.BindableObject
	{
	}
}
