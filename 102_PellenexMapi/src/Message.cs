using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using MsgReader.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Pellenex.Mapi
{
  /// <summary>
  /// An Outlook message file (.msg) on disk: its fields for document metadata, and filing it into
  /// an Outlook folder.
  /// </summary>
  public class Message
  {
    private readonly string path;

    public Message( string path )
    {
      this.path = path;
    }

    /// <summary>
    /// Puts the message into the Outlook folder with the path ("\\Store\Folder\Sub", with or
    /// without an "Outlook:" prefix) and returns the entry id of the item made there.
    /// </summary>
    public string FiletoOutlook( string folderPath )
    {
      if( folderPath.StartsWith( "Outlook:", StringComparison.OrdinalIgnoreCase ) )
      {
        folderPath = folderPath.Substring( "Outlook:".Length );
      }
      string[] names = folderPath.Split( new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries );
      Outlook.Application application = new Outlook.Application();
      Outlook.NameSpace session = application.Session;
      Outlook.MAPIFolder folder = session.Folders[names[0]];
      foreach( string name in names.Skip( 1 ) )
      {
        folder = folder.Folders[name];
      }
      var item = (Outlook.MailItem)session.OpenSharedItem( path );
      var filed = (Outlook.MailItem)item.Move( folder );
      string entryId = filed.EntryID;
      if( Marshal.IsComObject( item ) ) Marshal.ReleaseComObject( item );
      return entryId;
    }

    /// <summary>
    /// The message's values for the Em columns of a document library.
    /// </summary>
    public Dictionary<string, string> GetMetadataFieldsofMessage()
    {
      using( var message = new Storage.Message( path ) )
      {
        var attachmentNames = message.Attachments.OfType<Storage.Attachment>().Select( a => a.FileName ).ToList();
        return new Dictionary<string, string>
        {
          { "EmFrom", message.Sender?.DisplayName ?? string.Empty },
          { "EmFromSMTPAddress", message.Sender?.Email ?? string.Empty },
          { "EmTo", message.GetEmailRecipients( RecipientType.To, false, false ) },
          { "EmCC", message.GetEmailRecipients( RecipientType.Cc, false, false ) },
          { "EmSubject", message.Subject ?? string.Empty },
          { "EmCanonicalSubject", message.SubjectNormalized ?? message.Subject ?? string.Empty },
          { "EmDateSent", SentDate( message ) },
          { "EmAttachCount", attachmentNames.Count.ToString( CultureInfo.InvariantCulture ) },
          { "EmAttachmentNames", string.Join( "; ", attachmentNames ) },
        };
      }
    }

    /// <summary>
    /// The message's values for the older ValvaRo columns.
    /// </summary>
    public Dictionary<string, string> GetLegacyFieldsforSharePointUpload()
    {
      using( var message = new Storage.Message( path ) )
      {
        return new Dictionary<string, string>
        {
          { "Subject", message.Subject ?? string.Empty },
          { "Attachments Count", message.Attachments.Count.ToString( CultureInfo.InvariantCulture ) },
          { "Comment", string.Empty },
          { "NormalisedSubject", message.SubjectNormalized ?? message.Subject ?? string.Empty },
          { "From", message.Sender?.DisplayName ?? string.Empty },
          { "To", message.GetEmailRecipients( RecipientType.To, false, false ) },
          { "Cc", message.GetEmailRecipients( RecipientType.Cc, false, false ) },
          { "Sent Date", SentDate( message ) },
        };
      }
    }

    private static string SentDate( Storage.Message message )
    {
      return message.SentOn.HasValue
        ? message.SentOn.Value.UtcDateTime.ToString( "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture )
        : string.Empty;
    }
  }
}
