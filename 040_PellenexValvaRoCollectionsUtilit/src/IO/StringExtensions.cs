using System;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// String extension methods.
  /// </summary>
  public static class StringExtensions
  {
    /// <summary>
    /// Replace the given string by comparing the origial string based on 
    /// StringComparison enumeration
    /// </summary>
    /// <param name="originalString">Original string</param>
    /// <param name="oldValue">Value to be replaced</param>
    /// <param name="newValue">To be replaced with</param>
    /// <param name="comparisonType">Comparision type</param>
    /// <returns>String data</returns>
    public static string Replace(this string originalString, string oldValue, string newValue, StringComparison comparisonType)
    {
      // The search resumes after each inserted value, so a newValue that contains oldValue is not
      // replaced again. For example, "aXa" with "a" replaced by "ab" gives "abXab".
      int pos = 0;
      // An empty oldValue matches at every position, so passing one is not supported here.
      while ((pos = originalString.IndexOf(oldValue, pos, comparisonType)) != -1)
      {
        // Remove the old and insert the new 
        originalString = originalString.Substring(0, pos) + newValue + originalString.Substring(pos + oldValue.Length);
        pos += newValue.Length;
      }

      return originalString;
    }
  }
}
