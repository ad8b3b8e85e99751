using System;
using System.IO;
using System.Runtime.InteropServices;

using Cyredor.Mapi;

using ValvaRo.Search;

using Pellenex.Diagnostics;

namespace Cyredor.Search.Mm
{
/// <summary>
///   Encapsulates the behaviours associated with MAPI.
/// </summary>
public class ProjectWiseProtocolBuilder: MapiProtocolBuilder
{
  /// <summary>
  ///   Initialises a new <c>ProjectWiseProtocolBuilder</c> instance.
  /// </summary>
  /// <param name="indexData"> A reference to the index data instance for which this builder is building metadata. </param>
  /// <exception cref="ArgumentNullException"> <paramref name="indexData"/> is <b>nullptr</b>. </exception>
  public ProjectWiseProtocolBuilder(Index indexData) : base(indexData)
  {
  }

  /// <summary>
  ///   Indicates if the specified scanned item can be processed by this builder.
  /// </summary>
  /// <param name="item"> A <c>ScannedLocation</c> reference that describes a scanned item. </param>
  /// <returns> <b>true</b> if the item described by <paramref name="item"/> was accepted; <b>false</b> otherwise. </returns>
  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool Acceptable(ScannedLocation item)
  {
    const string message = "Checking acceptability";
    OnAnnounce(new Report(ReportLevelType.Info,this,message,item.Path));
    string ext = Path.GetExtension(item.Path);
    bool returnValue;
    // Only .msg and .eml extensions are accepted, in any letter case; a path with no extension is
    // rejected.
    if (string.Compare(ext,".msg",StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(ext,".eml",StringComparison.OrdinalIgnoreCase) == 0)
    {
      returnValue = true;
    }
    else
    {
      returnValue = false;
    }
    GC.KeepAlive(this);
    return returnValue;
  }
  
  /// <summary>
  ///   Relays the <c>Announce</c> event from the scanner to its own clients, if any.
  /// </summary>
  protected void RelayAnnounce(object sender,ReportEventArgs e)
  {
    raise_Announce(sender,e);
  }
}
}
