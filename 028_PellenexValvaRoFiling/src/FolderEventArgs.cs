/*
 * Event data naming the Outlook folder that a folder-level event concerns.
 */
using System;

using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public class FolderEventArgs : EventArgs
	{
		private Folder folder;

		public FolderEventArgs(Folder folder)
		{
			this.folder = folder;
		}

		public Folder Folder
		{
			get { return this.folder; }
		}
	}
}
