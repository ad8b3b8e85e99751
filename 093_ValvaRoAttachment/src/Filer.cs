using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using OpenMcdf;

namespace Pellenex.ValvaRo.Attachment
{
  /// <summary>
  /// Files the attachments of a cached Outlook message file (.msg, the compound file of
  /// [MS-OXMSG]) and writes changed copies of it.
  /// </summary>
  public static class Filer
  {
    private const string AttachmentStoragePrefix = "__attach_version1.0_#";
    private const string PropertiesStream = "__properties_version1.0";

    /// <summary>
    /// Writes the data of the attachment at the zero-based index into the folder under the name.
    /// </summary>
    public static void FileAttachment( string messagePath, int index, string folder, string name )
    {
      using( var message = new MsgReader.Outlook.Storage.Message( messagePath ) )
      {
        var attachment = message.Attachments[index] as MsgReader.Outlook.Storage.Attachment;
        if( attachment == null )
        {
          throw new InvalidOperationException( "Attachment " + index + " of the message is not a file." );
        }
        File.WriteAllBytes( Path.Combine( folder, name ), attachment.Data );
      }
    }

    /// <summary>
    /// Writes a copy of the message with no attachments to the target path, replacing it.
    /// </summary>
    public static void FileMessageWithoutAttachments( string messagePath, string targetPath )
    {
      File.Copy( messagePath, targetPath, true );
      File.SetAttributes( targetPath, FileAttributes.Normal );
      using( var root = RootStorage.Open( targetPath, FileMode.Open, FileAccess.ReadWrite, StorageModeFlags.None ) )
      {
        foreach( string storage in AttachmentStorages( root ) )
        {
          root.Delete( storage );
        }
        WriteAttachmentCounts( root, 0, 0 );
      }
    }

    /// <summary>
    /// Adds an HTML file attachment with the given name and content to the message file.
    /// </summary>
    public static void CreateHTMLAttachment( string messagePath, string name, string html )
    {
      using( var root = RootStorage.Open( messagePath, FileMode.Open, FileAccess.ReadWrite, StorageModeFlags.None ) )
      {
        List<string> existing = AttachmentStorages( root );
        int number = existing.Count == 0 ? 0 : existing.Max( s => Convert.ToInt32( s.Substring( AttachmentStoragePrefix.Length ), 16 ) ) + 1;
        Storage storage = root.CreateStorage( AttachmentStoragePrefix + number.ToString( "X8" ) );
        byte[] data = Encoding.UTF8.GetBytes( html );
        var properties = new MemoryStream();
        properties.Write( new byte[8], 0, 8 );
        WriteProperty( properties, 0x37050003, BitConverter.GetBytes( 1 ) );
        WriteProperty( properties, 0x0E200003, BitConverter.GetBytes( data.Length ) );
        foreach( int tag in new[] { 0x3707001F, 0x3704001F, 0x3001001F } )
        {
          WriteProperty( properties, tag, WriteValue( storage, tag, Encoding.Unicode.GetBytes( name ) ) );
        }
        WriteProperty( properties, 0x3703001F, WriteValue( storage, 0x3703001F, Encoding.Unicode.GetBytes( Path.GetExtension( name ) ) ) );
        WriteProperty( properties, 0x37010102, WriteValue( storage, 0x37010102, data ) );
        using( CfbStream stream = storage.CreateStream( PropertiesStream ) )
        {
          stream.Write( properties.ToArray(), 0, (int)properties.Length );
        }
        WriteAttachmentCounts( root, number + 1, existing.Count + 1 );
      }
    }

    private static List<string> AttachmentStorages( RootStorage root )
    {
      return root.EnumerateEntries()
        .Where( e => e.Type == EntryType.Storage && e.Name.StartsWith( AttachmentStoragePrefix, StringComparison.Ordinal ) )
        .Select( e => e.Name )
        .ToList();
    }

    /// <summary>
    /// The message's property stream header holds the next attachment id at 12 and the attachment count at 20.
    /// </summary>
    private static void WriteAttachmentCounts( RootStorage root, int nextId, int count )
    {
      using( CfbStream stream = root.OpenStream( PropertiesStream ) )
      {
        stream.Position = 12;
        stream.Write( BitConverter.GetBytes( nextId ), 0, 4 );
        stream.Position = 20;
        stream.Write( BitConverter.GetBytes( count ), 0, 4 );
      }
    }

    /// <summary>
    /// Writes a variable-size value into its own stream and returns its size for the property entry.
    /// </summary>
    private static byte[] WriteValue( Storage storage, int tag, byte[] data )
    {
      using( CfbStream stream = storage.CreateStream( "__substg1.0_" + tag.ToString( "X8" ) ) )
      {
        stream.Write( data, 0, data.Length );
      }
      return BitConverter.GetBytes( ( tag & 0xFFFF ) == 0x001F ? data.Length + 2 : data.Length );
    }

    private static void WriteProperty( MemoryStream properties, int tag, byte[] value )
    {
      var entry = new byte[16];
      BitConverter.GetBytes( tag ).CopyTo( entry, 0 );
      BitConverter.GetBytes( 6 ).CopyTo( entry, 4 );
      value.CopyTo( entry, 8 );
      properties.Write( entry, 0, entry.Length );
    }
  }
}
