using ValvaRo.Common.Native;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Common.Registry;
using Common.Locations;
using Common.Statistics;
using Common.Utilities;

namespace Common.Menu
{
	/// <summary>
	/// Simple functions used to faciliate menu callbacks in ValvaRo
	/// </summary>
	public static class Invoke
	{
		#region Public Properties
		/// <summary>
		/// Gets the directory containing the managed code for this copy of ValvaRo
		/// </summary>
		public static string AssemblyDirectory
		{
			get
			{
				// This is the folder of the executing assembly, which can differ from
				// Locator.InstallationDirectory used to find the executables.
				return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Opens the search window for the user with the given terms, optionally using the Electron search interface
		/// </summary>
		public static void Search(string terms, bool useElectronSearch = true)
		{
			if (terms == null)
				throw new ArgumentNullException("terms");

			// Find the search program we're after
			string filename = "MmSearch.exe";
			if(useElectronSearch)
			{
				filename = "ValvaRo.ElectronSearch.exe";
				// Only a leading "Location:" prefix is rewritten, compared case-insensitively; the
				// Electron search expects "locationid:" for location lookups and everything else
				// is wrapped as a raw query.
				if(terms.StartsWith("Location:", StringComparison.OrdinalIgnoreCase))
				{
					Regex regex = new Regex("Location:", RegexOptions.IgnoreCase);
					// The count of 1 limits the rewrite to the first match, so a later "Location:"
					// inside the terms is left as typed.
					terms = regex.Replace(terms, "locationid:", 1);
				}
				else if(!string.IsNullOrWhiteSpace(terms))
				{
					terms = "rawquery:" + terms;
				}
			}

			string directory = Locator.InstallationDirectory;
			string path64 = Path.Combine(directory, "x64", filename);
			string path86 = Path.Combine(directory, "x86", filename);
			string fullPath = String.Empty;
			// The 64-bit build wins when both copies are installed; the x86 folder is only used
			// when no x64 copy exists.
			if (File.Exists(path64))
				fullPath = path64;
			else if (File.Exists(path86))
				fullPath = path86;
			else
				throw new InvalidOperationException("Unable to find " + filename);
			
			// Pass the terms to it
			string flag = "4BD8719810E";
			string safeTerms = ProcessSanitizer.SanitizeArgument(terms, "terms");
			// The terms are wrapped in double quotes so terms containing spaces reach the search
			// program as one argument after the flag.
			string argument = string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\"", flag, safeTerms);
			string safePath = ProcessSanitizer.SanitizeFilePath(fullPath, "searchPath");

			// UseShellExecute is false so the sanitized path is started directly as an executable
			// rather than through shell file associations; a null return is treated as a launch
			// failure and the usage count is not incremented.
			if (Process.Start(new ProcessStartInfo { FileName = safePath, Arguments = argument, UseShellExecute = false }) == null)
				throw new InvalidOperationException("Unable to start search process");
			Statistics.Search.IncrementUsageCount();
		}

		/// <summary>
		/// Opens the search window for the user, optionally using the Electron search interface
		/// </summary>
		public static void Search(bool useElectronSearch = true)
		{
			Search(string.Empty, useElectronSearch);
		}

		/// <summary>
		/// Opens the ValvaRo about box for the user
		/// </summary>
		public static void AboutBox()
		{
			// Broadcast a registered message for the host to display the about box
			IntPtr windowHandle = Wrappers.GetActiveWindow();
			// The about box is shown by the host window that handles this registered message;
			// nothing is displayed here directly.
			Wrappers.BroadcastRegisteredMessage("ValvaRo-Show-About-Box", IntPtr.Zero, windowHandle);
		}

		/// <summary>
		/// Loads the given feature page on the web site
		/// </summary>
		public static void WebFeature(string feature, string parameter)
		{
			OpenUrl(CreateWebFeatureUrl(feature, parameter));
		}

		/// <summary>
		/// Loads the given feature on the web site
		/// </summary>
		public static void WebFeature(string feature)
		{
			WebFeature(feature, string.Empty);
		}

		/// <summary>
		/// Opens the root link of the help system in the default web browser
		/// </summary>
		public static void OpenHelpRootLink()
		{
			OpenUrl(CreateHelpRootLink());
		}

		/// <summary>
		/// Creates a link to the root of the help system
		/// </summary>
		public static string CreateHelpRootLink()
		{
			return CreateWebFeatureUrl("manuals");
		}

		/// <summary>
		/// Opens the given help topic link in the default web browser
		/// </summary>
		public static void OpenHelpTopicLink(string topicId)
		{
			OpenUrl(CreateHelpTopicLink(topicId));
		}

		/// <summary>
		/// Creates a web link to the given help topic ID
		/// </summary>
		public static string CreateHelpTopicLink(string topicId)
		{
			if (String.IsNullOrWhiteSpace(topicId))
				throw new ArgumentNullException("topicId");

			string link = String.Empty;

			// Matching is case-sensitive on the raw topic ID, while most branches lowercase the ID
			// when building the link.
			switch(topicId)
			{
				case "h_filing_dialog":
					// This dialog now has a help page that links to a page containing all the information
					link = string.Format(CultureInfo.InvariantCulture, "{0}Content/Resources/Manual Content/Filing with ValvaRo.htm#{1}", CreateHelpRootLink(), topicId.ToLower());
					break;
				case "h_locations_sharing_locations":
					link = string.Format(CultureInfo.InvariantCulture, "{0}Content/Resources/Manual Content/About Collections.htm#{1}", CreateHelpRootLink(), topicId.ToLower());
					break;
				case "h_dashboard.htm#Filing_Assistant_Dashboard":
					// This topic already carries its page name and anchor, so no ".htm" is
					// appended and its case is kept.
					link = string.Format(CultureInfo.InvariantCulture, "{0}Content/Resources/Manual Content/{1}", CreateHelpRootLink(), topicId);
					break;
				case "The New Search.htm#Advanced_Search":
					// This topic is lowercased but, like the one above, already includes ".htm"
					// and an anchor.
					link = string.Format(CultureInfo.InvariantCulture, "{0}Content/Resources/Manual Content/{1}", CreateHelpRootLink(), topicId.ToLower());
					break;
				default:
					// Any other topic ID is treated as a page name, e.g. "h_intro" becomes
					// ".../Manual Content/h_intro.htm".
					link = string.Format(CultureInfo.InvariantCulture, "{0}Content/Resources/Manual Content/{1}.htm", CreateHelpRootLink(), topicId.ToLower());
					break;
			}

			return link;
		}

		/// <summary>
		/// Shows the key manager, allowing the user to generate new keys and convert private keys to public keys
		/// </summary>
		public static void ManageKeys()
		{
			// Open the KeyManager process that's in our own installation directory
			string validatedPath = ProcessSanitizer.SanitizeFilePath(Path.Combine(Locator.InstallationDirectory, "KeyManager.exe"), "path");
			// A null return from Process.Start means no process was started, so usage is only
			// recorded after a successful launch.
			if (Process.Start(new ProcessStartInfo(validatedPath)) == null)
				throw new InvalidOperationException("Unable to start key manager process");
			Common.Statistics.ValvaRo.Logger.AddFeatureUsage("runKeyManager");
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Open URL and default click handler for web sites
		/// </summary>
		private static void OpenUrl(string url)
		{
			// URLs are checked as HTTP(S) before being handed to the shell, which opens them in
			// the default browser.
			string validatedUrl = UriValidator.ValidateHttpUrl(url, "url");
			ProcessStartInfo processInfo = new ProcessStartInfo
			{
				FileName = validatedUrl,
				UseShellExecute = true
			};
			Process.Start(processInfo);
		}

		/// <summary>
		/// Creates a feature URL without any parameters
		/// </summary>
		private static string CreateWebFeatureUrl(string feature)
		{
			return CreateWebFeatureUrl(feature, String.Empty);
		}

		/// <summary>
		/// Creates a web feature URL which works with the web site loader.
		/// This takes a formula like: 
		///		https://content.product.example/feature/welcome/4.30.3984.34082/upgrade
		/// and resolves it into the command components:
		///		<base URL>/<feature name>/<co-versioned equivalent version number>/<sub-command>
		/// </summary>
		private static string CreateWebFeatureUrl(string feature, string parameter)
		{
			if (String.IsNullOrWhiteSpace(feature))
				throw new ArgumentNullException("feature");

			if (parameter == null)
				throw new ArgumentNullException("parameter");

			// These three features are unversioned pages, so any non-empty parameter is rejected
			// rather than silently dropped.
			if (feature == "home" || feature == "support" || feature == "privacy")
			{
				if (parameter != String.Empty)
					throw new ArgumentOutOfRangeException("parameter", parameter, "Feature needs no parameters");
			}

			if (feature == "home" || feature == "support" || feature == "privacy")
			{
				return CreateFeatureUrl(RootUrl, feature);
			}
			else
			{
				// Every other feature gets this copy's version label in its path, e.g. RootUrl +
				// "welcome/4.30.3984.34082/upgrade".
				using (InstallationIdentification application = new InstallationIdentification())
				{
					return CreateParameterUrl(RootUrl, feature, application.VersionLabel, parameter);
				}
			}
		}

		/// <summary>
		/// Appends the given feature to the given root URL
		/// </summary>
		private static string CreateFeatureUrl(string root, string feature)
		{
			if (String.IsNullOrWhiteSpace(root))
				throw new ArgumentNullException("root");

			if (String.IsNullOrWhiteSpace(feature))
				throw new ArgumentNullException("feature");

			// The root must already end with a slash; with RootUrl and "support" this gives
			// ".../feature/support/".
			return root + feature + "/";
		}

		/// <summary>
		/// Adds the given version number to the end of the URL
		/// </summary>
		private static string CreateVersionedUrl(string root, string feature, string version)
		{
			if (String.IsNullOrWhiteSpace(version))
				throw new ArgumentNullException("version");

			return CreateFeatureUrl(root, feature) + version + "/";
		}

		/// <summary>
		/// Creates a full URL given the components
		/// </summary>
		private static string CreateParameterUrl(string root, string feature, string version, string parameter)
		{
			string url = CreateVersionedUrl(root, feature, version);
			// A whitespace-only parameter is left off, so the URL ends with the version and a
			// trailing slash.
			if (!String.IsNullOrWhiteSpace(parameter))
				url += parameter;

			return url;
		}
		#endregion

		#region Private Fields

		// All web-based commands use this URL as as root
		private static readonly string RootUrl = @"https://content.product.example/feature/";

		#endregion
	}
}
