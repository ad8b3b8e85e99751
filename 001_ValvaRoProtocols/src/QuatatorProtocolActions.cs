/*
 * Binds the Quatator protocol into the shared actions by forwarding each overridden operation to
 * QuatatorImplementation. GetDownloadItem, GetFileName, UploadFile and Delete are all in place.
 * That lets a Quatator item be either end of the inherited MoveTo and CopyTo: downloaded to a
 * temporary file and deleted after a move as a source, or receiving uploads as a destination.
 */
using Cyredor.DmLib.Clr;

using ValvaRo.Search;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace ValvaRo.Protocols
{
  /// <summary>
  /// Document management actions routed to QuatatorImplementation.
  /// </summary>
  public class QuatatorProtocolActions : AbstractProtocolActions
  {
    public override bool OpenItem(PathInformation path)
    {
      return QuatatorImplementation.OpenItem(path);
    }

    /// <summary>
    /// Copy only acts on sources whose Location protocol is Quatator.
    /// </summary>
    public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
    {
      QuatatorImplementation.Copy(sources, useWinforms);
    }

    public override bool ItemExists(PathInformation path)
    {
      return QuatatorImplementation.ItemExists(path);
    }

    public override void Delete(IEnumerable<PathInformation> paths)
    {
      QuatatorImplementation.Delete(paths);
    }

    public override string GetFileName(PathInformation path)
    {
      return QuatatorImplementation.GetFileName(path);
    }

    public override string GetDownloadItem(PathInformation path)
    {
      return QuatatorImplementation.GetDownloadItem(path);
    }

    public override bool UploadFile(PathInformation destination, string tempItem, string fileName)
    {
      return QuatatorImplementation.UploadFile(destination, tempItem, fileName);
    }
  }
}
