/*
 * Keeps module names as string constants, so callers refer to each module through one shared
 * value.
 */
namespace Pellenex.SnapnSend.Infrastructure
{
	public class ModuleNames
	{
		#region Fields

		public const string ImagesRepositoryModule = "ImagessRepositoryModule";
		public const string MarkupsRepositoryModule = "RepositoryModule";
		public const string ScreenCaptureModule = "ScreenCaptureModule";
		public const string TitleBarModule = "TitleBarModule";

		#endregion
	}
}
