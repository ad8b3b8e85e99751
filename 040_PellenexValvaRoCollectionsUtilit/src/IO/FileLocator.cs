/*
 * Shows the open and save dialogs for collection files and finds when a collection was last
 * changed and whether it can be reached. GetLastModifiedTime picks its route from the collection
 * type text: SharePoint and ViewPoint collections go through their status checks, and file
 * collections read the file's write time. The status checks catch and log every exception, and
 * report failure through a false return and a status that FileWatcher compares with the item's
 * stored one.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ValvaRo.Viewpoint.SearchUtilities;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	/// <summary>
	/// Availability of a collection or location and, for auto-discovered collections, the service
	/// that hosts it; FileWatcher raises a change whenever its computed value differs from the
	/// stored one.
	/// </summary>
	public enum CollectionStatus
	{
		AccessDenied,
		Available,
		Missing,
		NotSupported,
		Offline,
		ReadOnly,
		Unknown,
		ReadWrite,
		Denied,
		NoStatus,
		SharePoint,
		Teams,
		ViewPoint,
		Synergy,
		Procore,
		FileSystem,
		Qeep,
		Quatator,
		Huddle,
		OneDrive,
		ProjectWise,
		Location
	}

	public static class FileLocator
	{
		/// <summary>
		/// Returns the chosen path, or an empty string on cancel, where filterIndex is left as it
		/// was. FilterIndex counts from one, so 2 under the "Save As" title means the 5.3
		/// compatible entry.
		/// </summary>
		public static string SaveFile(string dialogTitle, string defaultPath, ref int filterIndex)
		{
			var filePath = string.Empty;

			using (var sfd = new SaveFileDialog())
			{
				sfd.DefaultExt = "mmcollection";
				sfd.DereferenceLinks = true;
				sfd.RestoreDirectory = true;
				sfd.CheckPathExists = true;
				sfd.AddExtension = true;
				sfd.Title = dialogTitle;

				if (dialogTitle.Equals("Save As", StringComparison.OrdinalIgnoreCase))
				{
					sfd.Filter = "Collections (*.mmcollection)|*.mmcollection|" +
								 " 5.3 Compatible mode (*.mmcollection)|*.mmcollection";
				}
				else
				{
					sfd.Filter = "Collections (*.mmcollection)|*.mmcollection";
				}

				sfd.InitialDirectory = string.IsNullOrEmpty(defaultPath) ? GetDefaultPath() : defaultPath;

				if (sfd.ShowDialog() == DialogResult.OK)
				{
					filterIndex = sfd.FilterIndex;
					filePath = sfd.FileName;
				}
			}

			return filePath;
		}

		/// <summary>
		/// The argument is used as the start folder, not as a file name; returns an empty string on
		/// cancel.
		/// </summary>
		public static string OpenFile(string defaultFileName)
		{
			string projectPath = string.Empty;
			if (string.IsNullOrEmpty(defaultFileName)) defaultFileName = GetDefaultPath();

			using (var ofd = new OpenFileDialog())
			{
				ofd.DefaultExt = "mmcollection";
				ofd.DereferenceLinks = true;
				ofd.RestoreDirectory = true;
				ofd.CheckPathExists = true;
				ofd.AddExtension = true;
				ofd.Title = "Open";
				ofd.Filter = "Collections (*.mmcollection)|*.mmcollection|" +
							 "Backup files (*.mmbackup)|*.mmbackup";

				ofd.InitialDirectory = defaultFileName;

				if (ofd.ShowDialog() == DialogResult.OK)
				{
					projectPath = ofd.FileName;
				}
			}

            return projectPath;
		}

		/// <summary>
		/// Type must not be null and is matched ignoring case. Qeep and sharepoint types, failed
		/// checks and the caught file errors all return the default DateTime.
		/// </summary>
		public static DateTime GetLastModifiedTime(string path, string type)
		{
			var lastModifiedTime = new DateTime();
			var ReportText = "Failed to generate Last Modified Time";
			try
			{
                // Any other type reads the file's UTC write time.
                if (type.Equals(CollectionType.sharepointcollection.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    CheckSharePointCollectionStatus(path, out lastModifiedTime, out var status);
                }
				else if (type.Equals(CollectionType.viewpointcollection.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					CheckViewPointCollectionStatus(path, out lastModifiedTime, out var status);
				}
				else if (!type.Equals(CollectionType.qeep.ToString(), StringComparison.OrdinalIgnoreCase)
						 && !type.Equals(CollectionType.sharepoint.ToString(), StringComparison.OrdinalIgnoreCase))
					lastModifiedTime = File.GetLastWriteTimeUtc(path);
			}
			catch (UnauthorizedAccessException uex)
			{
				CollectionLogger.Instance.Log(ReportText, uex, ReportLevelType.Error);
			}
			catch (NotSupportedException nex)
			{
				CollectionLogger.Instance.Log(ReportText, nex, ReportLevelType.Error);
			}
			catch (IOException ioex)
			{
				CollectionLogger.Instance.Log(ReportText, ioex, ReportLevelType.Error);
			}
			catch (ArgumentException aex)
			{
				CollectionLogger.Instance.Log(ReportText, aex, ReportLevelType.Error);
			}

			return lastModifiedTime;
		}

		/// <summary>
		/// Splits at the last slash or backslash: Projects/Site/a.mmcollection looks up
		/// a.mmcollection in Projects/Site. Found gives true and ReadWrite, not found gives false
		/// and NoStatus, and any exception gives false and Offline, including a path with no slash,
		/// where Substring(0, -1) throws.
		/// </summary>
		public static bool CheckViewPointCollectionStatus(string filePath, out DateTime lastModifiedTime, out CollectionStatus status)
		{
			lastModifiedTime = new DateTime();
			status = CollectionStatus.NoStatus;
			try
			{
                var charArr = new[] { '/', '\\' };
                var lastIndex = filePath.LastIndexOfAny(charArr);
                var directoryPath = filePath.Substring(0, lastIndex);
                var fileName = filePath.Substring(lastIndex + 1);

				var vpManager = new ViewpointManager(new ViewpointAdapter(directoryPath));
				var viewPointItem = vpManager.GetViewPointItem(directoryPath, fileName);
				if (viewPointItem != null)
				{
					lastModifiedTime = viewPointItem.LastModifiedTime;
					status = CollectionStatus.ReadWrite;
					return true;
				}
				else
				{
                    status = CollectionStatus.NoStatus;
                    return false;
                }

            }
            catch (Exception exception)
			{
                status = CollectionStatus.Offline;
                CollectionLogger.Instance.Log("Exception in retrieving viewpoint collection", exception, ReportLevelType.Error);
			}

			return false;
		}

		/// <summary>
		/// Splits the path like the ViewPoint check. An exception message containing "404 (Not
		/// Found)" gives Missing, any other exception gives Offline, and both return false.
		/// </summary>
		public static bool CheckSharePointCollectionStatus(string path, out DateTime lastModifiedTime, out CollectionStatus status)
		{
			lastModifiedTime = new DateTime();
            status = CollectionStatus.Unknown;
			try
            {
                CollectionLogger.Instance.Log("Checking status and last modified time of sharepoint collection", path, ReportLevelType.Information);

                var charArr = new[] { '/', '\\' };
                var lastIndex = path.LastIndexOfAny(charArr);
                var listUrl = path.Substring(0, lastIndex);
                var name = path.Substring(lastIndex + 1);

                var sharePointManager = new global::ValvaRo.SharePoint.SearchUtilities.SharePointManager();
				var item = sharePointManager.GetMailItemByName(listUrl, name);

                lastModifiedTime = item.TimeLastModified;
                status = CollectionStatus.ReadWrite;
                return true;
            }
			catch (Exception exception)
			{
                if (!string.IsNullOrEmpty(exception.Message) && exception.Message.Contains("404 (Not Found)"))
                {
                    status = CollectionStatus.Missing;
                }
                else
                {
                    status = CollectionStatus.Offline;
                }
                    
				CollectionLogger.Instance.Log("Exception in retrieving sharepoint collection", exception, ReportLevelType.Error);
			}

			return false;
		}

		/// <summary>
		/// Folder of the last master configuration update file, or the per-user ValvaRo folder when
		/// unset.
		/// </summary>
		private static string GetDefaultPath()
		{
			var retval = RegistryLocator.MasterConfigurationPath;
			return string.IsNullOrEmpty(retval) ? PathLocator.MMAppDataPath : retval;
		}
	}
}
