namespace Pellenex.ValvaRo.Indexer.Components
{
  using System;
  using Cyredor.Search;
  using Cyredor.Search.Mm;
  using global::ValvaRo.Procore;
  using global::ValvaRo.Search;
  using Pellenex.Diagnostics;
  
  /// <summary>
  /// Builds index metadata for Procore e-mails.
  /// </summary>
  public class ProcoreProtocolBuilder : SynergyProtocolBuilder, IBuilder, IReporter
  {
    /// <summary>
    /// Initialises a new instance of the ProcoreProtocolBuilder class.
    /// </summary>
    /// <param name="indexData">The index data.</param>
    public ProcoreProtocolBuilder(Index indexData)
      : base(indexData)
    {

    }

    /// <summary>
    /// Downloads the e-mail of a scanned item and builds its metadata.
    /// </summary>
    /// <param name="item">The scanned item.</param>
    /// <returns>The metadata.</returns>
    public new Metadata Build(ScannedLocation item)
    {
      // The empty start value marks that nothing was downloaded, so the finally block has no file
      // to delete.
      string saveFile = string.Empty;

      try
      {
        ProcoreLogger.Instance.Log("About to  Build  Procore email data. Location ", string.Format("{0}",item.NormalisedPath), Pellenex.Diagnostics.ReportLevelType.Information);

        string itemName  = item.ItemName;
        // The folder name holds the project id with a trailing separator, which is removed here.
        string projectId = item.FolderName.TrimEnd('\\');
        string docId     = item.DocumentId.ToString();
        string downloadUrl = item.Url;

        saveFile = new ProcoreManager (projectId).GetEmail(downloadUrl,docId, itemName);
        ProcoreLogger.Instance.Profile();

        // The base builder reads the downloaded file, which must still exist at this point.
        Metadata result  = base.Build(saveFile, item);
        ProcoreLogger.Instance.Profile();

        return result;
      }
      finally {
        // The temporary download is always removed, whether building succeeded or failed.
        if (!string.IsNullOrEmpty(saveFile))
        {
          System.IO.File.Delete(saveFile);
        }
      }
    }
  }
}
