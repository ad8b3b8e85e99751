using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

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

    /// <summary>
    /// Removes the filing tags ValvaRo puts in subjects ("[Pending]" in any case, "[Filed dd Mmm yyyy hh:mm]"
    /// and "[yyyy-mm-dd hhmmss]") and the spaces around what is left.
    /// </summary>
    public static string StripSubjectTags( string subject )
    {
      if( subject == null )
      {
        return null;
      }
      return Regex.Replace( subject, @"\[\d\d\d\d-\d\d-\d\d \d{6}\]|\[Filed \d\d \p{L}{3} \d{4} \d\d:\d\d\]|\[Pending\]", string.Empty, RegexOptions.IgnoreCase ).Trim();
    }

    /// <summary>
    /// An HTML page with one link per filed attachment path, named by its file name.
    /// </summary>
    public static string GetHTMLAttachmentLinks( IEnumerable<string> paths )
    {
      var html = new StringBuilder( "<html><body><p>Filed attachments:</p><ul>" );
      foreach( string path in paths )
      {
        html.Append( "<li><a href=\"" ).Append( WebUtility.HtmlEncode( new Uri( path ).AbsoluteUri ) ).Append( "\">" )
            .Append( WebUtility.HtmlEncode( Path.GetFileName( path ) ) ).Append( "</a></li>" );
      }
      return html.Append( "</ul></body></html>" ).ToString();
    }
  }
}
