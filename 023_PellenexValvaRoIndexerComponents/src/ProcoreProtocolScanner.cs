using ValvaRo.Search;
using Pellenex.ValvaRo.Indexer.Communication;
using System;
using System.IO;
using System.Collections.Generic;
using Cyredor.Search;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;

namespace Pellenex.ValvaRo.Indexer.Components
{
  /// <summary>
  /// Scans Procore project locations for e-mails.
  /// </summary>
  public class ProcoreProtocolScanner : AbstractScanner, IDisposable
  {
    #region Constructors
    /// <summary>
    /// Initialises a new instance of the <see cref="ProcoreProtocolScanner"/> class.
    /// </summary>
    public ProcoreProtocolScanner()
      : base("Procore", "\\")
    {

    }
    #endregion

    #region Fields
    private bool disposedValue;
    #endregion

    #region Methods
    #region Protected Methods
    /// <summary>
    /// Dispose
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      if (!this.disposedValue)
      {
        this.disposedValue = true;
      }
    }

    /// <summary>
    /// Scans all e-mails of a Procore project location.
    /// </summary>
    /// <param name="folder">The location.</param>
    protected override void ScanProtocolFolder(string folder)
    {
      try 
      { 
        folder = folder.TrimEnd('\\');

        // DateTime.MinValue asks for every e-mail, so each scan lists the whole project rather
        // than only recent changes.
        DateTime startTime = DateTime.MinValue;

        IList<global::ValvaRo.Procore.ProcoreItem> allEmails = new global::ValvaRo.Procore.ProcoreManager(folder).GetAllEmails(startTime);

        global::ValvaRo.Procore.ProcoreLogger.Instance.Log("Number of emails scanned in location: " + allEmails.Count.ToString(), folder, Pellenex.Diagnostics.ReportLevelType.Information);

        foreach (global::ValvaRo.Procore.ProcoreItem item in allEmails)
        {
          ScanFile(folder, item);
        }
      }
      catch (Exception exception) {
        global::ValvaRo.Procore.ProcoreLogger.Instance.Log("Exception occured in scanprotocolfolder method:", exception, Pellenex.Diagnostics.ReportLevelType.Error);
        // Rethrowing with throw exception resets the stack trace; the finally block still logs
        // before the exception leaves the method.
        throw exception;
      }
      finally
      {
        global::ValvaRo.Procore.ProcoreLogger.Instance.Log("In finally block. Scanning finished for location",folder,Pellenex.Diagnostics.ReportLevelType.Information);
      }
    }

    /// <summary>
    /// Scan through a file.
    /// </summary>
    /// <param name="folder">The folder.</param>
    /// <param name="scannedItem">The Procore item.</param>
    private void ScanFile(string folder, global::ValvaRo.Procore.ProcoreItem scannedItem)
    {
      // The document id is prefixed so that e-mails with the same item name still get distinct
      // paths.
      string itemName = scannedItem.DocumentId + "&" + scannedItem.ItemName;

      DateTime lastWriteTime = scannedItem.LastModifiedTime;
      int length = scannedItem.ItemSize;

      // Convert.ToInt64 throws FormatException on a non-numeric id, which aborts the whole folder
      // scan.
      long parentId    = Convert.ToInt64(scannedItem.ProjectId);
      long documentId  = Convert.ToInt64(scannedItem.DocumentId);
      string url       = scannedItem.Downloadurl;

      // The path joins the trimmed project folder, the separator and the item name;
      // ProcoreProtocolBuilder later trims the separator off FolderName to recover the project id.
      Location newLocation = CreateLocation(folder + FolderSeparator + itemName);
      ScannedLocation item = CreateScannedLocation(newLocation,lastWriteTime, length,documentId,parentId,url);

      OnItemScan(item);
    }

    /// <summary>
    /// Rescans the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    public override void RescanPath(PathInformation path)
    {
    }

    /// <summary>
    /// Creates the scanned location.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <param name="lastWriteTime">Last time of the write.</param>
    /// <param name="size">The size.</param>
    /// <returns>The location.</returns>
    protected virtual ScannedLocation CreateScannedLocation(Location location
      , DateTime lastWriteTime, long size, long documentId, long parentFolderId, string downloadUrl)
    {
      return new ScannedLocation(location, lastWriteTime, size, documentId, parentFolderId, downloadUrl);
    }


    /// <summary>
    /// Creates the scanned location.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <param name="lastWriteTime">Last time of the write.</param>
    /// <param name="size">The size.</param>
    /// <returns>The location.</returns>
    protected virtual ScannedLocation CreateScannedLocation(Location location
      , DateTime lastWriteTime, long size)
    {
      return new ScannedLocation(location, lastWriteTime, size);
    }

    /// <summary>
    /// Creates the scanned location.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <returns>The location.</returns>
    /// <exception cref="ArgumentNullException">
    /// <para>Thrown when a supplied object is null.
    /// </para>
    /// <para> - or - </para>
    /// <para>Thrown when a supplied object is null.</para>
    /// </exception>
    protected virtual ScannedLocation CreateScannedLocation(Location location)
    {
      // This overload reads size and time from the file system through the path, unlike the
      // Procore overload above, which takes them from the item.
      FindInfo findInfo = FileFinder.BuildInformation(location.Path);
      return CreateScannedLocation(location, findInfo.LastWriteTimeUtc
        , findInfo.Length);
    }

    /// <summary>
    /// Creates a scanned location.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The scanned location.</returns>
    /// <exception cref="ArgumentNullException">
    /// <para>Thrown when a required parameter is null.
    /// </para>
    /// <para> - or - </para>
    /// <para>Thrown when a required parameter is null.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para>Thrown when the parameter is empty or whitespace.
    /// </para>
    /// <para> - or - </para>
    /// <para>Thrown when the parameter is empty or whitespace.</para>
    /// </exception>
    protected virtual ScannedLocation CreateScannedLocation(string path)
    {
      Location location = CreateLocation(path);
      return CreateScannedLocation(location);
    }

    /// <summary>
    /// Creates the location.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>Returns the location.</returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown when a required parameter is null.</exception>
    /// <exception cref="ArgumentException">
    /// Thrown when a parameter is empty or whitespace.</exception>
    protected override Location CreateLocation(string path)
    {
      return new Location("Procore", path, FolderSeparator);

    }

    protected override void OnEndScanningFolder(Location folder)
    {
      base.OnEndScanningFolder(folder);
    }

    #endregion
    #endregion
    #region Public Methods

    public void Dispose()
    {
      Dispose(true);
    }

    #endregion
  }
}
