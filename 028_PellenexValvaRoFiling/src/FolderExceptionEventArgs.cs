/*
 * Event data for a folder whose processing threw, pairing the folder with the exception it raised.
 */
using System;

using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public class FolderExceptionEventArgs : FolderEventArgs
	{
		public FolderExceptionEventArgs(Folder folder, System.Exception folderError)
			: base(folder)
		{
			this.Error = folderError;
		}

		public System.Exception Error { get; private set; }
	}
}
