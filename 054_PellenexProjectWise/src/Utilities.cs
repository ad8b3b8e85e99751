using System;
using System.IO;

namespace Pellenex.ProjectWise
{
  /// <summary>
  /// Where the ProjectWise client is installed.
  /// </summary>
  public static class Utilities
  {
    /// <summary>
    /// The bin folder of the ProjectWise client under Program Files, or under the 32-bit Program
    /// Files folder when x86 is set.
    /// </summary>
    public static string GetProjectWiseBinPath(bool x86)
    {
      string programFiles = Environment.GetFolderPath(x86 ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
      return Path.Combine(programFiles, "Bentley", "ProjectWise", "bin");
    }
  }
}
