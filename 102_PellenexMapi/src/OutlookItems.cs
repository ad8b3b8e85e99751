using System;
using System.Collections.Generic;
using System.IO;
using Pellenex.ValvaRo.BatchFiling;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Pellenex.Mapi
{
  /// <summary>
  /// Messages of the running Outlook taken by store and entry ID, for the batch filer: saving one
  /// to a file, marking it filed, and removing it afterwards. The message last opened is kept until
  /// ClearCachedMessage.
  /// </summary>
  public class OutlookItems
  {
    private Outlook.MailItem cachedMessage;
    private string cachedEntryId;

    /// <summary>
    /// "Key": the file name the message is filed under (the configured file-name pattern);
    /// "FilePath": a new file in the folder to save it to first.
    /// </summary>
    public Dictionary<string, string> GetTempFilePath( string storeId, string entryId, string tempFolder )
    {
      Outlook.MailItem message = GetMessage( storeId, entryId );
      string fileName = Expansions.BuildFileName( message, message.Subject ?? string.Empty, tempFolder );
      return new Dictionary<string, string>
      {
        { "Key", fileName },
        { "FilePath", Path.Combine( tempFolder, Guid.NewGuid().ToString( "N" ) + ".msg" ) },
      };
    }

    public bool SaveToTempFolder( string storeId, string entryId, string path )
    {
      GetMessage( storeId, entryId ).SaveAs( path, Outlook.OlSaveAsType.olMSGUnicode );
      return File.Exists( path );
    }

    /// <summary>
    /// Marks the message filed: with addFiledCategory it gets the "Filed" category.
    /// </summary>
    public void UpdateOutlookMessage( string storeId, string entryId, bool addFiledCategory )
    {
      Outlook.MailItem message = GetMessage( storeId, entryId );
      if( addFiledCategory )
      {
        string categories = message.Categories ?? string.Empty;
        if( Array.IndexOf( categories.Split( new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries ), "Filed" ) < 0 )
        {
          message.Categories = categories.Length == 0 ? "Filed" : categories + ", Filed";
        }
      }
      message.Save();
    }

    /// <summary>
    /// Moves the message to the Deleted Items folder of its store.
    /// </summary>
    public void MoveToDeletedItemsFolder( string storeId, string folderId, string entryId )
    {
      Outlook.MailItem message = GetMessage( storeId, entryId );
      Outlook.Folder folder = (Outlook.Folder)Session.GetFolderFromID( folderId, storeId );
      message.Move( folder.Store.GetDefaultFolder( Outlook.OlDefaultFolders.olFolderDeletedItems ) );
      ClearCachedMessage();
    }

    public void PermanentlyDeleteMessage( string storeId, string folderId, string entryId )
    {
      GetMessage( storeId, entryId ).Delete();
      ClearCachedMessage();
    }

    /// <summary>
    /// "Subject", "From", "To" and "Recipients" (addresses joined by ';') of the message, or
    /// "Exception" with the failure's text when it cannot be read.
    /// </summary>
    public Dictionary<string, string> GetMessageForMobileFiling( string storeId, string entryId )
    {
      try
      {
        Outlook.MailItem message = GetMessage( storeId, entryId );
        var recipients = new List<string>();
        foreach( Outlook.Recipient recipient in message.Recipients )
        {
          recipients.Add( recipient.Address );
        }
        return new Dictionary<string, string>
        {
          { "Subject", message.Subject ?? string.Empty },
          { "From", message.SenderEmailAddress ?? string.Empty },
          { "To", message.To ?? string.Empty },
          { "Recipients", string.Join( ";", recipients ) },
        };
      }
      catch( Exception e )
      {
        return new Dictionary<string, string> { { "Exception", e.Message } };
      }
    }

    public void ClearCachedMessage()
    {
      cachedMessage = null;
      cachedEntryId = null;
    }

    private static Outlook.NameSpace Session
    {
      get { return new Outlook.Application().GetNamespace( "MAPI" ); }
    }

    private Outlook.MailItem GetMessage( string storeId, string entryId )
    {
      if( cachedMessage == null || cachedEntryId != entryId )
      {
        cachedMessage = (Outlook.MailItem)Session.GetItemFromID( entryId, storeId );
        cachedEntryId = entryId;
      }
      return cachedMessage;
    }
  }
}
