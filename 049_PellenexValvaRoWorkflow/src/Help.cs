/*
 * Opens the compiled help file ValvaRo.chm, which is expected in the same directory as the
 * executing assembly, optionally at a given section.
 */
namespace Pellenex.ValvaRo.Workflow
{
  using System.Reflection;
  using System.Windows.Forms;
  using System.IO;

  internal static class Help
  {
    public static void Show(string section)
    {
      string helpFile = BuildHelpFilePath();

      System.Windows.Forms.Help.ShowHelp(null, helpFile, section);
    }

    public static void Show()
    {
      Help.Show(null);
    }

    private static string BuildHelpFilePath()
    {
      // Location is the assembly's full file path, so only its directory is kept.
      string projectPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      return projectPath + Path.DirectorySeparatorChar + "ValvaRo.chm";
    }
  }
}
