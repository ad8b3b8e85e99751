/*
 * Collects UI region names as string constants, so views and the shell can refer to each region
 * through one shared value; each value equals its field name.
 */
namespace Pellenex.SnapnSend.Infrastructure
{
	public class RegionNames
	{
		#region Fields

		public const string ApplicationViewRegion = "ApplicationViewRegion";
		public const string EditViewRegion = "EditViewRegion";
		public const string GadgetViewRegion = "GadgetViewRegion";
		public const string ImagesViewRegion = "ImagesViewRegion";
		public const string ListViewRegion = "ListViewRegion";
		public const string MarkupsViewRegion = "MarkupsViewRegion";
		public const string ShellWindowRegion = "ShellWindowRegion";
		public const string TitleBarRegion = "TitleBarRegion";

		#endregion
	}
}
