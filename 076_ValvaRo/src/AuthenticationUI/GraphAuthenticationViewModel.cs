namespace ValvaRo.AuthenticationUI
{
	using System.ComponentModel;
	using System.Windows.Controls;
	using Pellenex.Wpf;

	using System;

	/// <summary>
	/// Bindable object that identifies the model for the window view.
	/// </summary>
	public class GraphAuthenticationViewModel : BindableObject
	{
		/// <summary>
		/// What the authorization is requested for
		/// </summary>
		private string _authorizationFor;

		/// <summary>
		/// The url for authentication on the WebBrowser
		/// </summary>
		private Uri _authorizationUri;

		/// <summary>
		/// Code received after authentication
		/// </summary>
		private Uri _authorizationCodeUri;

		/// <summary>
		/// Custom Constructor
		/// </summary>
		/// <param name="authorizationFor"></param>
		/// <param name="authorizationUri"></param>
		public GraphAuthenticationViewModel(string authorizationFor, Uri authorizationUri)
		{
			// Set through the properties so change notifications fire even during construction.
			this.AuthorizationUri = authorizationUri;
			this.AuthorizationFor = authorizationFor;
		}

		/// <summary>
		/// What the authorization is requested for
		/// </summary>
		public string AuthorizationFor
		{
			get
			{
				return this._authorizationFor;
			}
			set
			{
				this._authorizationFor = value;
				// Notification is raised on every set, even when the value is unchanged.
				RaisePropertyChanged(nameof(this.AuthorizationFor));
			}
		}

		/// <summary>
		/// URL for authentication
		/// </summary>
		public Uri AuthorizationUri
		{
			get
			{
				return this._authorizationUri;
			}
			set
			{
				this._authorizationUri = value;
				RaisePropertyChanged(nameof(this.AuthorizationUri));
			}
		}

		/// <summary>
		/// URL after authentication
		/// </summary>
		public Uri AuthorizationCodeUri
		{
			get
			{
				return this._authorizationCodeUri;
			}
			set
			{
				this._authorizationCodeUri = value;
				// Nothing in this class fills this value; it starts null until a binding or caller
				// sets it.
				RaisePropertyChanged(nameof(this.AuthorizationCodeUri));
			}
		}
	}
}
