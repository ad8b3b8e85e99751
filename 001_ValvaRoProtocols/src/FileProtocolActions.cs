/*
 * Binds the File protocol into the shared protocol actions by overriding each supported operation
 * to call the matching static method of FileImplementation. MoveTo and CopyTo are inherited from
 * AbstractProtocolActions, and they reach this class through GetFileName and UploadFile.
 */
using ValvaRo.Search;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;

namespace ValvaRo.Protocols
{
  public class FileProtocolActions : AbstractProtocolActions
  {
    public override MailItem GetItem(PathInformation path)
    {
      return FileImplementation.GetItem(path);
    }

    public override void LinkItems(IEnumerable<PathInformation> paths)
    {
      FileImplementation.LinkItems(paths);
    }

    public override bool OpenItem(PathInformation path)
    {
      return FileImplementation.OpenItem(path);
    }

    public override void ExploreFolder(PathInformation path)
    {
      FileImplementation.ExploreFolder(path);
    }

    public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
    {
      FileImplementation.Copy(sources, useWinforms);
    }

    public override void Delete(IEnumerable<PathInformation> paths)
    {
      FileImplementation.Delete(paths);
    }

    public override bool FolderExists(PathInformation path)
    {
      return FileImplementation.FolderExists(path);
    }

    public override bool ItemExists(PathInformation path)
    {
      return FileImplementation.ItemExists(path);
    }

    /// <summary>
    /// The File item name is used unchanged, unlike Quatator, which drops the key part before
    /// '&amp;'.
    /// </summary>
    public override string GetFileName(PathInformation path)
    {
      return FileImplementation.GetFileName(path);
    }

    public override string? GetDownloadItem(PathInformation path)
    {
      throw new System.NotImplementedException();
    }

    /// <summary>
    /// As a destination for a non-File source, this copies the downloaded temporary file into the
    /// folder and renames it to fileName.
    /// </summary>
    public override bool UploadFile(PathInformation destination, string sourcePath, string fileName)
    {
      return FileImplementation.UploadFile(destination, sourcePath, fileName);
    }
  }
}
