// Stands in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack, Shell):
// the native Windows file/folder picker. No native dialog is shown here and no one can choose, so every
// ShowDialog answers as a dialog closed without a choice: Cancel, and FileName is not available after it.
using System;
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The chosen file or folder; like the real dialog, throws when no choice was made (always, here).
        /// </summary>
        public string FileName
        {
            get { throw new InvalidOperationException("File name not available - dialog was not shown or was cancelled."); }
        }

        public CommonFileDialogResult ShowDialog()
        {
            return CommonFileDialogResult.Cancel;
        }

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            return this.ShowDialog();
        }

        public void Dispose()
        {
        }
    }
}
