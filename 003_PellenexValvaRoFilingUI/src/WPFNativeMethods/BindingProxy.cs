using System.Windows;

namespace Pellenex.ValvaRo.FilingUI.WPFNativeMethods
{
	/// <summary>
	/// Dummy proxy class which bypasses element tree to get datacontext of a column
	/// </summary>
	public class BindingProxy : Freezable
	{
		#region Fields
		/// <summary>
		/// Data to cache
		/// </summary>
		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object),
				typeof(BindingProxy), new UIPropertyMetadata(null));
		#endregion

		#region Public methods
		/// <summary>
		/// Data property getter and setter
		/// </summary>
		public object Data
		{
			// As a Freezable, the proxy can take an inherited DataContext from outside the element
			// tree. Grid columns sit outside it and bind through Data.
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		/// <summary>
		/// When implemented in a derived class, creates a new instance of the <see cref="T:System.Windows.Freezable" /> derived class.
		/// </summary>
		/// <returns>
		/// The new instance.
		/// </returns>
		protected override Freezable CreateInstanceCore()
		{
			// Freezable requires this factory for cloning; returning a BindingProxy keeps clones
			// the same type.
			return new BindingProxy();
		}
		#endregion
	}
}
