/*
 * Wraps a filing location so that, for Outlook locations, a base path holding a folder entry ID is
 * reported as that folder's display path instead. The Path getter decides this on its first read:
 * it checks whether the protocol matches Outlook, then tries to resolve the stored path through a
 * new Outlook Application and its MAPI namespace. The results are cached in the private fields.
 * The COM objects obtained along the way are released in finally blocks.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;
using ValvaRo.Search;

namespace Pellenex.ValvaRo.Indexer.Components
{
	public enum OutlookLocationType
	{
		EntryId,
		Path,
		Unknown
	}

	[Serializable]
	public class SearchFilingLocation : FilingLocation
	{
		public SearchFilingLocation(FilingLocation location)
			: base(location)
		{ }

		/// <summary>
		/// The null check runs only after the base constructor has already been given the argument.
		/// </summary>
		public SearchFilingLocation(SearchFilingLocation location)
			: base(location)
		{
			if (location == null) throw new ArgumentNullException("location");
		}

		public override string Path
		{
			get
			{
				//only for Outlook implmentation
				if (this.outlook == null)
				{
					// The protocol match is cached, so later reads of Path skip it.
					this.outlook = this.MatchProtocol("Outlook");
				}

				if (this.outlook.Value)
				{
					if (this.outlookType == OutlookLocationType.Unknown)
					{
						// The trailing folder separator is trimmed first, because the lookup wants
						// the bare entry ID.
						MAPIFolder folder = GetFolderByEntryId(PathInformation.TrimFolderSeparator(base.Path, this.FolderSeparator));

						if (folder != null)
						{
							try
							{
								this.outlookPath = PathInformation.TrailFolderSeparator(folder.FolderPath, this.FolderSeparator);
								this.outlookType = OutlookLocationType.EntryId;
							}
							finally
							{
								if (Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
							}
						}
						else
						{
							// A path that does not resolve is treated as a plain path from now on,
							// so later reads return base.Path without calling Outlook again.
							this.outlookType = OutlookLocationType.Path;
						}
					}

					switch (this.outlookType)
					{
						case OutlookLocationType.EntryId:
							return this.outlookPath;
						case OutlookLocationType.Unknown:
							throw new InvalidOperationException("Outlook location type has not been determined");
					}
				}

				return base.Path;
			}
		}

		private static MAPIFolder GetFolderByEntryId(string entryId)
		{
			Application outlookApp = new Application(); // Outlook.Application, CLSID 0006F03A-0000-0000-C000-000000000046
			try
			{
				NameSpace mapi = outlookApp.GetNamespace("MAPI");
				try
				{
					return GetFolderByEntryId(mapi, entryId);
				}
				finally
				{
					if (Marshal.IsComObject(mapi)) Marshal.ReleaseComObject(mapi);
				}
			}
			finally
			{
				if (Marshal.IsComObject(outlookApp)) Marshal.ReleaseComObject(outlookApp);
			}
		}

		private static MAPIFolder GetFolderByEntryId(NameSpace mapi, string entryId)
		{
			if (mapi == null) throw new ArgumentNullException("mapi");
			if (entryId == null) throw new ArgumentNullException("entryId");

			try
			{
				// Type.Missing leaves the store argument unspecified. A COM or argument error
				// becomes null, which the getter reads as "not an entry ID".
				return ((_NameSpace)mapi).GetFolderFromID(entryId, Type.Missing);
			}
			catch (COMException)
			{
				return null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		string outlookPath;
		bool? outlook;
		/// <summary>
		/// Unknown means the Outlook path has not been resolved yet. The getter sets it to EntryId
		/// or Path on its first Outlook read.
		/// </summary>
		OutlookLocationType outlookType = OutlookLocationType.Unknown;
	}
}
