using Pellenex.Diagnostics;

namespace Pellenex.ProjectWise
{
  /// <summary>
  /// Log helper of the search routines: writes a formatted line to the ProjectWise log.
  /// </summary>
  public static class BPSUtilities
  {
    public static void WriteLog(string format, params object[] args)
    {
      ProjectWiseLogger.Instance.Log(string.Format(format, args), string.Empty, ReportLevelType.Error);
    }
  }
}
