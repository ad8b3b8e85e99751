/*
 * Wraps a filing location so that an Outlook location stored as a folder entry id reports the
 * folder's readable path. The Path getter classifies the location once per instance. It resolves
 * ids through a static cache shared by all instances or, on a cache miss, through a fresh Outlook
 * MAPI session.
 */
namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	using System;

	using ValvaRo.Locations;

	using Microsoft.Office.Interop.Outlook;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using global::ValvaRo.Search;


	public class ConsoleDialogLocation : FilingLocation
	{
		private int rank;
		private FilingLocationType locationType;
		private string outlookPath;
		private bool? outlook;
		private OutlookLocationType outlookType = OutlookLocationType.Unknown;
		/// <summary>
		/// Maps an entry id to its resolved folder path. It is shared by all instances, so each id
		/// that resolves is queried in Outlook only once per process.
		/// </summary>
		private static Dictionary<string, string> outlookFolderPathCache = new Dictionary<string, string>();
		
		public ConsoleDialogLocation ( FilingLocation location ) : base ( location )
		{
		}

		public override string Path
		{
			get
			{
				if ( !outlook.HasValue )
				{
					outlook = this.MatchProtocol ( "Outlook" );
				}

				if ( outlook.Value )
				{
					if ( outlookType == OutlookLocationType.Unknown )
					{
						string folderSeparator = this.FolderSeparator;
						string path = PathInformation.TrimFolderSeparator ( base.Path, folderSeparator );

						// A backslash means the text is already a folder path, not an entry id, so
						// Outlook is not queried.
						if ( path.Contains ( @"\" ) )
						{
							outlookType = OutlookLocationType.Path;
						}
						else
						{
							# region Lookup from cache
							if ( outlookFolderPathCache.TryGetValue ( path, out outlookPath ) )
							{
								outlookType = OutlookLocationType.EntryId;
							}
							# endregion

							# region Look up in Outlook
							else
							{
								MAPIFolder folder = GetFolderByEntryId ( path );

								if ( folder != null )
								{
									try
									{
										outlookPath = PathInformation.TrailFolderSeparator ( folder.FolderPath, folderSeparator );
										outlookType = OutlookLocationType.EntryId;

										if ( !outlookFolderPathCache.ContainsKey ( path ) )
										{
											outlookFolderPathCache.Add ( path, outlookPath );
										}
									}
									finally
									{
										// The caller owns the folder returned by
										// GetFolderByEntryId, and it is released even if reading
										// FolderPath throws.
										Marshal.ReleaseComObject ( folder );
									}
								}
								else
								{
									// When Outlook returns no folder, the text is treated as a
									// plain path, and the base path is returned from then on.
									outlookType = OutlookLocationType.Path;
								}
							}
							# endregion
						}
					}

					// A Path type falls through the switch to the base path, while EntryId returns
					// the resolved folder path.
					switch ( outlookType )
					{
						case OutlookLocationType.EntryId:
							return outlookPath;

						case OutlookLocationType.Unknown:
							throw new InvalidOperationException ( "Outlook location type has not been determined" );
					}
				}

				return base.Path;
			}
		}
		private static MAPIFolder GetFolderByEntryId ( string entryId )
		{
			Application outlook = new Application ();

			try
			{
				NameSpace mapi = outlook.GetNamespace ( "MAPI" );

				try
				{
					return GetFolderByEntryId ( mapi, entryId );
				}
				finally
				{
					Marshal.ReleaseComObject ( mapi );
				}
			}
			finally
			{
				Marshal.ReleaseComObject ( outlook );
			}
		}

		private static MAPIFolder GetFolderByEntryId ( NameSpace mapi, string entryId )
		{
			if ( mapi == null ) throw new ArgumentNullException ( "mapi" );
			if ( entryId == null ) throw new ArgumentNullException ( "entryId" );

			// A malformed id, or one unknown to the current profile, yields null rather than an
			// exception.
			try
			{
				return mapi.GetFolderFromID ( entryId );
			}
			catch ( ArgumentException )
			{
				// Not a valid entry id.
				return null;
			}
			catch ( COMException )
			{
				// Item does not exist for current user profile
				return null;
			}
		}
	}
}
