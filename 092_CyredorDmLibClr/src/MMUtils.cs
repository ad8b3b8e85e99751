using System;
using System.IO;

namespace Cyredor.DmLib.Clr
{
  /// <summary>
  /// File helpers shared by the ValvaRo parts.
  /// </summary>
  public static class MMUtils
  {
    /// <summary>
    /// Creates an empty file with a name not yet taken in the folder of the user's temporary
    /// directory, and returns its path. The caller owns the file and deletes it.
    /// </summary>
    /// <param name="prefix">The start of the file name.</param>
    /// <param name="extension">The extension, with its dot.</param>
    /// <param name="attempts">How many names are tried before an error is let through.</param>
    /// <param name="folder">The folder under the temporary directory, created when missing.</param>
    public static string GetTemporaryFile( string prefix, string extension, int attempts, string folder )
    {
      string directory = Path.Combine( Path.GetTempPath(), folder );
      Directory.CreateDirectory( directory );

      for( int attempt = 1; ; attempt++ )
      {
        string path = Path.Combine( directory, prefix + Guid.NewGuid().ToString( "N" ) + extension );
        try
        {
          // CreateNew fails when the name is taken, so two callers never share a file.
          using( new FileStream( path, FileMode.CreateNew ) )
          {
          }
          return path;
        }
        catch( IOException ) when( attempt < attempts )
        {
        }
      }
    }
  }
}
