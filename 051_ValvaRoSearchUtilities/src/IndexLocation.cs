using System;
using System.Globalization;
using System.IO;
using Cyredor.Search;
using Common.Registry;
using Pellenex.Diagnostics;
using IndexLocationBase = Cyredor.Search.IndexLocation;

namespace ValvaRo.Search.Utilities {

  /// <summary>
  /// Retrieves the Outspacer index location from the Outspacer redirected config.
  /// </summary>
  public class IndexLocation : IndexLocationBase {

    #region Constants

    /// <summary>
    /// The index folder name is derived from this value in BuildIndexDirectory. Changing it moves
    /// the index to a different folder.
    /// </summary>
    const int IndexVersion = 2600;

    #endregion

    #region Fields

    /// <summary>
    /// Built lazily on first access to CommunicationDirectory and then cached, so later changes to
    /// the redirected root are not picked up.
    /// </summary>
    string communicationDirectory;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the full path and name of the communication directory.
    /// </summary>
    /// <value>The communication directory.</value>
    public string CommunicationDirectory {
      get {
        // Null means not yet built. BuildCommunicationDirectory never returns null, so the path is
        // only built once.
        if (communicationDirectory == null)
          communicationDirectory = BuildCommunicationDirectory();
        return communicationDirectory;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the path where app data is stored, such as the index.
    /// </summary>    
    public string BuildLocalProductDirectory(string companyName) {
      return BuildLocalProductDirectory(companyName, ProductName);
    }

    /// <summary>
    /// Creates the fallback root path used if network locations are unavailable.
    /// </summary>
    public string BuildFallbackRootDirectory() {
      string appDataDir = BuildLocalProductDirectory();
      // The local product directory already ends with a backslash, so plain concatenation is
      // enough.
      return appDataDir + "Index\\";
    }

    /// <summary>
    /// Creates the fallback backup path used if network locations are unavailable.
    /// </summary>
    public string BuildFallbackBackupDirectory() {
      string appDataDir = BuildLocalProductDirectory();
      return appDataDir + "BackupIndex\\";
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Overrides <see cref="Cyredor.Search.IndexLocation.BuildCompanyName()" />.
    /// </summary>
    protected override string BuildCompanyName() {
      return "brineLix";
    }

    /// <summary>
    /// Overrides <see cref="Cyredor.Search.IndexLocation.BuildProductName()" />.
    /// </summary>
    protected override string BuildProductName() {
      return "ValvaRo";
    }

    /// <summary>
    /// Overrides <see cref="Cyredor.Search.IndexLocation.BuildIndexDirectory()" />.
    /// </summary>
    protected override string BuildIndexDirectory() {
      // IndexVersion / 1000.0 gives the folder name, e.g. 2600 becomes 2.6. ToString uses the
      // current culture, so under a comma-decimal culture the folder is "2,6" rather than "2.6".
      string versionPath = (IndexVersion / 1000.0).ToString();
      return Path.Combine(BuildRootDirectory(), versionPath);
    }

    /// <summary>
    /// Overrides <see cref="Cyredor.Search.IndexLocation.BuildRootDirectory()" />.
    /// </summary>
    protected override string BuildRootDirectory() {
      // Favour revised index location where possible
      string root = UserSettings.Redirected_RootDirectory;
      // A non-empty redirected root wins over the registry key and the local fallback. The
      // trailing separator keeps the result a directory path.
      if (!string.IsNullOrEmpty(root))
        return Path.Combine(root, "Index\\");
      // Fall back to old methods
      return RedirectDirectory("SearchRootDirectory",
                               BuildFallbackRootDirectory());
    }

    /// <summary>
    /// Overrides <see cref="Cyredor.Search.IndexLocation.BuildBackupDirectory()" />.
    /// </summary>
    protected override string BuildBackupDirectory() {
      // Favour revised index location where possible
      string root = UserSettings.Redirected_RootDirectory;
      // Uses the same precedence as BuildRootDirectory, so the backup folder sits next to the
      // index under a redirected root.
      if (!string.IsNullOrEmpty(root))
        return Path.Combine(root, "BackupIndex\\");
      // Fall back to old methods
      return RedirectDirectory("SearchBackupDirectory",
                               BuildFallbackBackupDirectory());
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Creates the communication path.
    /// </summary>
    /// <returns></returns>
    string BuildCommunicationDirectory() {
      string root = UserSettings.Redirected_RootDirectory;
      // A redirected root takes precedence. Otherwise the queues live under the local product
      // directory, which already ends with a separator.
      if (!string.IsNullOrEmpty(root))
        return Path.Combine(root, "Search", "Communication", "Queues\\");
      var productRoot = BuildLocalProductDirectory();
      return $"{productRoot}Search\\Communication\\Queues\\";
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Gets the path where app data is stored, such as the index.
    /// </summary>
    /// <returns></returns>    
    string BuildLocalProductDirectory() {
      // Uses CompanyName, so the company part of the path comes from BuildCompanyName.
      return BuildLocalProductDirectory(CompanyName);
    }

    /// <summary>
    /// Redirects the specified key to a path.
    /// </summary>
    /// <param name="key">A registry key.</param>
    /// <param name="fallback">The fall back.</param>
    /// <returns></returns>
    string Redirect(string key, string fallback) {
      try {
        // The Announce subscription lasts only for this lookup, so its reports are forwarded while
        // Redirections is alive.
        using (var redirections = new Redirections()) {
          redirections.Announce += OnAnnounce;
          return redirections.Obtain(key, fallback);
        }
      }
      catch (RegistryPathUnavailableException) {
        // An unreadable registry path is reported at Information level and the caller gets the
        // fallback instead of an exception.
        OnAnnounce(new Report(ReportLevelType.Information, this,
                              "Unable to read ValvaRo mirrored configuration, using fallback"));
      }
      return fallback;
    }

    /// <summary>
    /// Redirects the directory in a safe manner.
    /// </summary>
    /// <param name="key">The key under which the configured path is stored.</param>
    /// <param name="fallback">The fall back.</param>
    /// <returns></returns>
    string RedirectDirectory(string key, string fallback) {
      string directory = Redirect(key, fallback);
      // The trailing separator is only added to a non-blank result, so an empty or whitespace
      // value passes through unchanged.
      if (!string.IsNullOrWhiteSpace(directory))
        directory = PathInformation.TrailFolderSeparator(directory, "\\");
      return directory;
    }

    #endregion

    #region Other methods

    /// <summary>
    /// Gets the path where the current user can store files and directories.
    /// </summary>
    /// <param name="companyName">Name of the company.</param>
    /// <param name="productName">Name of the product.</param>
    /// <returns></returns>
    static string BuildLocalProductDirectory(string companyName, string productName) {
      // Always ends in a backslash, so callers append subfolder names directly without adding a
      // separator.
      return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}\\{2}\\",
                           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                           companyName, productName);
    }

    #endregion
  }
}
