namespace Cyredor.Search.Mm
{
  using System;
  using System.Runtime.ExceptionServices;
  using System.IO;
  using Pellenex.Diagnostics;

  /// <summary>
  /// Specification from SearchableItem-.
  /// Manage the name given to this subclass so that it reflects the type of binary file to be indexed.
  /// </summary>
  public class FileProtocolBuilder : MapiProtocolBuilder, IBuilder
  {
    public FileProtocolBuilder (
      Index indexData)
      : base (indexData)
    {
    } // FileProtocolBuilder

    /// <summary>
    /// The item will usually have the extension (fileExtension) which created this object.
    /// However, there may be
    ///   MIME messages with extension different from *.EML and previously encountered content types;
    ///   disparate message stores with previously encountered extensions.
    /// </summary>
    public virtual bool Acceptable(
      ScannedLocation item)
    {
      // Every item is announced, including those rejected below.
      OnAnnounce (new Report (ReportLevelType.Debug, this, "Checking acceptability", item.Path));

      string fileExtension = Path.GetExtension (item.Path);
      // Only the last extension counts, in any case. "a.MSG" passes, while "a.msg.bak" and a path
      // with no extension fail.
      return ((string.Compare(fileExtension, ".MSG", StringComparison.OrdinalIgnoreCase) == 0) || (string.Compare(fileExtension, ".EML", StringComparison.OrdinalIgnoreCase) == 0));
    } // Acceptable

    /// <summary>
    /// Passes on the incoming sender unchanged rather than this builder.
    /// </summary>
    void RelayAnnounce (object sender, ReportEventArgs e)
    {
      raise_Announce (sender, e);
    } // RelayAnnounce
  } // class FileProtocolBuilder
}
