using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Cyredor.DmLib.Clr
{
  /// <summary>
  /// Copies, moves and deletes files, and puts files on the clipboard as Windows Explorer does.
  /// </summary>
  public static class FileMovement
  {
    /// <summary>
    /// Copies the files into the destination folder under their own names, replacing files of the same name.
    /// </summary>
    public static void CopyTo( IEnumerable<string> sources, string destination )
    {
      foreach( string source in sources )
      {
        File.Copy( source, Path.Combine( destination, Path.GetFileName( source ) ), true );
      }
    }

    /// <summary>
    /// Moves the files into the destination folder under their own names, replacing files of the same name.
    /// </summary>
    public static void MoveTo( IEnumerable<string> sources, string destination )
    {
      foreach( string source in sources )
      {
        string target = Path.Combine( destination, Path.GetFileName( source ) );
        if( File.Exists( target ) )
        {
          File.Delete( target );
        }
        File.Move( source, target );
      }
    }

    /// <summary>
    /// Deletes the files; a file already gone is passed over.
    /// </summary>
    public static void Delete( IEnumerable<string> paths )
    {
      foreach( string path in paths )
      {
        File.Delete( path );
      }
    }

    /// <summary>
    /// Puts the files on the clipboard from the calling thread, which must be a Windows Forms (STA) thread.
    /// </summary>
    public static void Copy_Winforms( IEnumerable<string> paths )
    {
      Clipboard.SetDataObject( CreateDataObject( paths ), true );
    }

    /// <summary>
    /// Puts the files on the clipboard from a thread of its own, so any thread may call it.
    /// </summary>
    public static void Copy_MFC( IEnumerable<string> paths )
    {
      DataObject data = CreateDataObject( paths );
      Exception error = null;
      var thread = new Thread( () =>
      {
        try
        {
          Clipboard.SetDataObject( data, true );
        }
        catch( Exception ex )
        {
          error = ex;
        }
      } );
      thread.SetApartmentState( ApartmentState.STA );
      thread.Start();
      thread.Join();
      if( error != null )
      {
        throw error;
      }
    }

    /// <summary>
    /// The file list, marked to be copied (not moved) when pasted.
    /// </summary>
    private static DataObject CreateDataObject( IEnumerable<string> paths )
    {
      var files = new StringCollection();
      files.AddRange( paths.ToArray() );
      var data = new DataObject();
      data.SetFileDropList( files );
      data.SetData( "Preferred DropEffect", new MemoryStream( BitConverter.GetBytes( (int)DragDropEffects.Copy ) ) );
      return data;
    }
  }
}
