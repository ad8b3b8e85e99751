/*
 * Represents a plain file-system location. Its status is always Unknown, and its descriptions are
 * the backslash-separated parts of its path. BrowseFolder climbs from the stored path to the
 * nearest existing directory, opens the folder picker there, and stores whatever is picked as the
 * new Folder.
 */
using System;
using System.IO;
using System.Windows;
using Pellenex.ValvaRo.Collections.Utilities.Outlook;

namespace ValvaRo.LocationsStatus.Utilities
{
    internal class FileFolderProtocol : FolderProtocol
    {
        internal FileFolderProtocol(string folder)
            : base(folder)
        {
            this.EntryId = string.Empty;
        }

        public override string[] Descriptions
        {
            get
            {
                // Descriptions are worked out only when first read and then kept in the base
                // property, e.g. Folder "C:\Data\Jobs" gives ["C:", "Data", "Jobs"].
                if (base.Descriptions == null || base.Descriptions.Length < 1)
                {
                    if (!string.IsNullOrEmpty(this.Folder))
                    {
                        base.Descriptions = this.Folder.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    }
                }

                return base.Descriptions;
            }

            set
            {
                base.Descriptions = value;
            }
        }

        public override LocationStatus IsAvailable
        {
            get { return LocationStatus.Unknown; }
        }

        private bool IsValidPath
        {
            get { return PathRoot.IsPathRooted(this.Folder); }
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter);
        }

        public override bool BrowseFolder(object parameter)
        {
            Window window = parameter as Window;
            string directory = this.Folder;
            char[] directorySeparators = { '\\', '/' };
            // The loop runs once per path segment, which caps how far it can climb. Example: with
            // "C:\A\B\f.txt" and only C:\A existing, it runs 4 times: it moves to C:\A\B, then to
            // C:\A, then stops because an existing directory maps to itself.
            foreach (var _ in directory.Split(directorySeparators))
            {
                try
                {
                    var parentDirectory = Directory.Exists(directory) ? directory : Path.GetDirectoryName(directory);
                    if (parentDirectory == directory)
                    {
                        break;
                    }
                    directory = parentDirectory;
                }
                catch (ArgumentException)
                {
                    // A path that Path.GetDirectoryName rejects makes the picker open with no
                    // starting directory.
                    directory = string.Empty;
                }
            }
            // If the dialog is cancelled, Folder becomes empty, so the base call returns false.
            this.Folder = DirectoryLocator.BrowseToAdd(directory, window);

            return base.BrowseFolder(null);
        }
    }
}
