namespace ValvaRo.AuthenticationUI
{
	using System.ComponentModel;
	using System.Windows.Controls;
	using Pellenex.Wpf;


	/// <summary>
	/// Bindable object that identifies the model for the window view.
	/// </summary>
	public class AuthenticationViewModel : BindableObject
	{
		/// <summary>
		/// URL to navigate to
		/// </summary>
		private string navigateUrl;

		public AuthenticationViewModel()
		{
			
		}

		/// <summary>
		/// URL to navigate to
		/// </summary>
		public string NavigateUri
		{
			get
			{
				return navigateUrl;
			}
			set
			{
				navigateUrl = value;
				// The name raised does not match the property name NavigateUri, so bindings to
				// NavigateUri are not refreshed by this notification.
				RaisePropertyChanged("NavigateUrlChanged");
			}
		}

	}
}
