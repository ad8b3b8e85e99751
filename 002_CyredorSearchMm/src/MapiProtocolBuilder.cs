namespace Cyredor.Search.Mm
{
  using System;
  using System.IO;
  using Microsoft.Win32;
  using Pellenex.Diagnostics;

  /// <summary>
  /// Base for builders that use the MAPI session and address book held statically by
  /// StartupController.
  /// </summary>
  public class MapiProtocolBuilder : AbstractBuilder
  {
    protected Cyredor.Mapi.CCachedAddressBook AddressBook
    {
      get
      {
        Cyredor.Mapi.CCachedAddressBook result = StartupController.AddressBook;
        // Keeps this builder reachable until the static pointer has been read.
        GC.KeepAlive (this);
        return result;
      } // get
    } // AddressBook

    protected Cyredor.Mapi.CMapiSession Session
    {
      get
      {
        Cyredor.Mapi.CMapiSession result = StartupController.Session;
        GC.KeepAlive (this);
        return result;
      } // get
    } // Session

    #region Attributes
    protected Index IndexData
    {
      get
      {
        return m_indexData;
      } // get
    } // IndexData
    #endregion Attributes

    #region Operations
    /// <summary>
    /// Call this at the start of a thread.
    /// </summary>
    public virtual void Initialise()
    {
    }

    public virtual void Terminate()
    {
    }

    /// <summary>
    /// Builds the metadata of the item from the mail file at its path.
    /// </summary>
    public virtual Metadata Build (
      ScannedLocation item)
    {
      return Build (item.Path, item);
    }

    /// <summary>
    /// Builds the metadata of the item from a mail file, which may be a local copy of it: a .msg
    /// file is read as a MAPI message, any other as a MIME (.eml) message. The item gives the
    /// protocol, location, time and size.
    /// </summary>
    protected Metadata Build (
      string filePath,
      ScannedLocation item)
    {
      OnAnnounce (new Report (ReportLevelType.Debug, this, "Building", filePath));

      Metadata metadata;
      if (string.Compare (Path.GetExtension (filePath), ".MSG", StringComparison.OrdinalIgnoreCase) == 0)
      {
        EmailMetadata_File email = new EmailMetadata_File (IndexData, AddressBook);
        email.Construct (filePath);
        metadata = email;
      }
      else
      {
        EmailMetadata_MimeKitFile email = new EmailMetadata_MimeKitFile (IndexData, Session, AddressBook);
        email.Construct (filePath);
        metadata = email;
      }
      AddScannedInformation (metadata, item);
      return metadata;
    }
    #endregion Operations

    #region Constructors
    public MapiProtocolBuilder (
        Index indexData)
      {
      m_indexData = indexData;
      }
    #endregion Constructors

    #region Events

    // This event handler relays reports from aggregate objects which do not have the modifier synchronized.
    // The event must have the modifier synchronized on it whereby its subscribers can register and deregister safely.
    public virtual event EventHandler<ReportEventArgs> Announce;

    protected virtual void OnAnnounce (
      Report message)
    {
      // Reports raised here always name this builder as sender. raise_Announce takes the sender as
      // a parameter so that relayed reports keep their first sender.
      raise_Announce (this, new ReportEventArgs(message));
    }

    // The "raise_EventName" method must not be synchronized because another thread on which the subscriber is running
    // could have already locked this object before the raising object and the subscriber could take control away from
    // the raising object.
    protected virtual void raise_Announce (
      Object sender,
      ReportEventArgs e)
    {
      // The local copy keeps a concurrent unsubscribe from causing a NullReferenceException.
      // Handlers run on the raising thread.
      EventHandler<ReportEventArgs> announce = Announce;
      if (announce != null)
        announce (sender, e);
    }
    #endregion Events

    private Index m_indexData;
  } // class MapiProtocolBuilder
}
