/*
 * Owns one WPF splash screen for the process. ShowSplashScreen creates it from an embedded image
 * on first use and shows it without closing it automatically. CloseSplashScreen closes it and
 * clears the field, so the next show builds a new one.
 */
using System;
using System.Reflection;
using System.Windows;


namespace Pellenex.SnapnSend.Infrastructure
{
	public class SplashScreenHelper
	{
		#region Constructors

		private SplashScreenHelper()
		{
		}

		#endregion


		#region Class Properties

		public static SplashScreenHelper Instance
		{
			get { return _instance; }
		}

		#endregion


		#region Function Members

		public void CloseSplashScreen()
		{
			if (_splashScreen != null)
			{
				_splashScreen.Close(TimeSpan.MinValue);
				_splashScreen = null;
			}
		}

		public void ShowSplashScreen()
		{
			if (_splashScreen == null)
				_splashScreen = new SplashScreen(Assembly.GetExecutingAssembly(), @"/Resources/Images/splashscreen.png");

			_splashScreen.Show(false);
		}

		#endregion


		#region Fields

		private static readonly SplashScreenHelper _instance = new SplashScreenHelper();

		private SplashScreen _splashScreen;

		#endregion
	}
}
