/*
 * Brings the stored user settings into a usable state. MakeValid replaces each missing or
 * unsupported value with a supported default, a system value or a fixed color. It also creates the
 * repository folders when they are missing, enforces a minimum window size and moves the gadget
 * back inside the work area. UpgradeIfNecessary carries settings over from an earlier version
 * once. Both change Settings.Default in memory and neither saves it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.Properties;


namespace Pellenex.SnapnSend.Infrastructure
{
	public class SettingsHelper
	{
		#region Constructors

		private SettingsHelper()
		{
		}

		#endregion


		#region Class Properties

		public static SettingsHelper Instance
		{
			get { return _instance; }
		}

		#endregion


		#region Function Members

		public void MakeValid()
		{
			// A null or unsupported culture falls back in order to the current UI culture, then
			// its parent, then the default. For example, with current culture fr-CA and only fr
			// supported, fr is chosen.
			if (Settings.Default.UICulture == null || !GlobalConstants.Instance.SupportedUICultures.Contains(Settings.Default.UICulture))
			{
				if (GlobalConstants.Instance.SupportedUICultures.Contains(CultureInfo.CurrentUICulture))
					Settings.Default.UICulture = CultureInfo.CurrentUICulture;
				else if (GlobalConstants.Instance.SupportedUICultures.Contains(CultureInfo.CurrentUICulture.Parent))
					Settings.Default.UICulture = CultureInfo.CurrentUICulture.Parent;
				else
					Settings.Default.UICulture = GlobalConstants.Instance.DefaultUICulture;
			}


            // A missing author defaults to the current OS user name, with an empty string as the
            // second argument.
            if (Settings.Default.Author == null)
                Settings.Default.Author = new Author(Environment.UserName, string.Empty);


            if (Settings.Default.FontBackgroundColor == null)
                Settings.Default.FontBackgroundColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(255, 255, 255, 255);

            if (Settings.Default.FontColor == null)
                Settings.Default.FontColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(255, 255, 0, 0);

            if (Settings.Default.FontFamily == null)
                Settings.Default.FontFamily = SystemFonts.MessageFontFamily;

			// The font size must match one of the supported sizes exactly; any other stored value
			// is replaced by the default.
			if (!GlobalConstants.Instance.SupportedFontSizes.Contains(Settings.Default.FontSize))
				Settings.Default.FontSize = GlobalConstants.Instance.DefaultFontSize;

            if (Settings.Default.HighlightColor == null)
                Settings.Default.HighlightColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(255, 255, 255, 0);


            // A null path takes the default folder. A stored path whose folder no longer exists is
            // kept and the folder is recreated. CreateDirectory also builds missing parent folders
            // and throws if the path cannot be created.
            if (Settings.Default.ImageRepositoryPath == null || !Directory.Exists(Settings.Default.ImageRepositoryPath))
            {
                if (Settings.Default.ImageRepositoryPath == null)
                    Settings.Default.ImageRepositoryPath = GlobalConstants.Instance.DefaultImagesFolderPath;

                if (!Directory.Exists(Settings.Default.ImageRepositoryPath))
                    Directory.CreateDirectory(Settings.Default.ImageRepositoryPath);
            }

            if (Settings.Default.MarkupRepositoryPath == null || !Directory.Exists(Settings.Default.MarkupRepositoryPath))
            {
                if (Settings.Default.MarkupRepositoryPath == null)
                    Settings.Default.MarkupRepositoryPath = GlobalConstants.Instance.DefaultMarkupsFolderPath;

                if (!Directory.Exists(Settings.Default.MarkupRepositoryPath))
                    Directory.CreateDirectory(Settings.Default.MarkupRepositoryPath);
            }

            if (Settings.Default.LineColor == null)
                Settings.Default.LineColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(255, 255, 0, 0);

            if (Settings.Default.BorderColor == null)
                Settings.Default.BorderColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(255, 255, 0, 0);

            if (Settings.Default.MarkupBackgroundColor == null)
                Settings.Default.MarkupBackgroundColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(255, 255, 255, 255);

            if (Settings.Default.MarkupRepositoryPathList == null)
				Settings.Default.MarkupRepositoryPathList = new ArrayList();

			if (Settings.Default.ProjectList == null)
				Settings.Default.ProjectList = new ArrayList();

			if (Settings.Default.RecentColorList == null)
				Settings.Default.RecentColorList = new ArrayList();


			// The export, e-mail and screenshot formats are checked one by one, so a bad value in
			// one does not reset the others.
			if (!GlobalConstants.Instance.SupportedImageExportFormats.Contains(Settings.Default.ExportImageFormat))
				Settings.Default.ExportImageFormat = GlobalConstants.Instance.DefaultImageFormat;

			if (!GlobalConstants.Instance.SupportedImageExportFormats.Contains(Settings.Default.EmailImageFormat))
				Settings.Default.EmailImageFormat = GlobalConstants.Instance.DefaultImageFormat;

			if (!GlobalConstants.Instance.SupportedImageExportFormats.Contains(Settings.Default.ScreenshotImageFormat))
				Settings.Default.ScreenshotImageFormat = GlobalConstants.Instance.DefaultImageFormat;


            // Only lower bounds apply: a stored 150 x 80 window becomes 200 x 100, and larger
            // sizes are kept.
            if (Settings.Default.ApplicationWindowWidth < 200)
                Settings.Default.ApplicationWindowWidth = 200;

            if (Settings.Default.ApplicationWindowHeight < 100)
                Settings.Default.ApplicationWindowHeight = 100;


		    // If the gadget's top-left point falls outside the work area, it moves to the middle
		    // of the top edge; a 1920 x 1040 work area at (0, 0) gives left 960, top 0. Only that
		    // corner is tested.
		    var workingArea = SystemParameters.WorkArea;

		    if (!workingArea.Contains(Settings.Default.GadgetWindowLeft, Settings.Default.GadgetWindowTop))
		    {
		        Settings.Default.GadgetWindowLeft = workingArea.Left + (workingArea.Width/2);
		        Settings.Default.GadgetWindowTop = workingArea.Top;
		    }
			

			// Assigning these values to themselves sends them through the settings setter, so its
			// change events fire even though the values stay the same.
			Settings.Default.ForceSoftwareRendering = Settings.Default.ForceSoftwareRendering;
			Settings.Default.EnableGadget = Settings.Default.EnableGadget;
		}

		/// <summary>
		/// Runs Upgrade only while CallUpgrade is set, then clears the flag afterward, so a value
		/// copied in by Upgrade cannot leave it true. The cleared flag only lasts across runs once
		/// the settings are saved.
		/// </summary>
		public void UpgradeIfNecessary()
		{
			if (!Settings.Default.CallUpgrade)
				return;

			Settings.Default.Upgrade();
			Settings.Default.CallUpgrade = false;
		}

		#endregion


		#region Fields

		private static readonly SettingsHelper _instance = new SettingsHelper();

		#endregion
	}
}
