namespace Pellenex.ValvaRo.ConsoleUI.ExtendedMethods
{
	/// <summary>
	/// Extension used by the main view model to pass on its data to the window headers data template underlying data display.
	/// </summary>
	public class BindingProxy : System.Windows.Freezable
	{
		// Method used by freezable for common intialisation
		protected override System.Windows.Freezable CreateInstanceCore()
		{
			// Freezable needs a new instance of the derived type here. Being a Freezable lets the
			// proxy, placed in resources, inherit the DataContext so elements outside the visual
			// tree can bind through Data.
			return new BindingProxy ();
		}

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		// Using a DependencyProperty as the backing store for Data. This enables animation, styling, binding, etc...
		public static readonly System.Windows.DependencyProperty DataProperty =
			System.Windows.DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new System.Windows.UIPropertyMetadata(null));
	}
}
