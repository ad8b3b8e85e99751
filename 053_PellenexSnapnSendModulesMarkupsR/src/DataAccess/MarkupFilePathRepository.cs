/*
 * Keeps one process-wide map from each directory that holds markup files to the file names found
 * in it. Recursively scanning a search folder fills the map, and removing a search folder empties
 * it subfolder by subfolder. Every addition or removal raises a directory or file event, and the
 * markup repository listens to the file events to open or drop markups. Scanning a folder again
 * adds only names not yet present, so repeated scans raise no duplicate events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Permissions;
using Pellenex.SnapnSend.Infrastructure;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupFilePathRepository
    {

        /// <summary>
        /// Single shared instance, built when the type is initialized; the private constructor
        /// prevents any other instance.
        /// </summary>
        private static readonly MarkupFilePathRepository _instance = new MarkupFilePathRepository();

        /// <summary>
        /// Key is a directory's full path as given by FileInfo.DirectoryName, and the value is the
        /// bare file names found there. The default ordinal comparer means the same folder spelled
        /// with different case makes a separate key.
        /// </summary>
        private readonly Dictionary<string, List<string>> _markupFilePaths = new Dictionary<string, List<string>>();

        private MarkupFilePathRepository()
        {
        }

        public static MarkupFilePathRepository Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Returns a snapshot of the directory keys, meaning every folder that held a match,
        /// including subfolders, not the folders originally passed in.
        /// </summary>
        public List<string> GetMarkupSearchPaths()
        {
            return _markupFilePaths.Keys.ToList();
        }

        /// <summary>
        /// Only the dictionary is copied; the lists inside are shared, so editing one changes the
        /// repository's own state.
        /// </summary>
        public Dictionary<string, List<string>> GetMarkupFilePaths()
        {
            return new Dictionary<string, List<string>>(_markupFilePaths); 
        }

        /// <summary>
        /// Paths are scanned in order, so an exception on one path leaves the earlier paths already
        /// added and skips the rest.
        /// </summary>
        public void AddFromSearchPath(IList<string> searchPaths)
          
        {
           if(searchPaths == null)
            {
                throw new ArgumentNullException("searchPaths");
            }

            // build file path list
            foreach(var searchPath in searchPaths)
            {
                AddFromSearchPath(searchPath);
            }
        }

        public void RemoveFromSearchPath(IList<string> searchPaths)
        {
            if(searchPaths == null)
            {
                throw new ArgumentNullException("searchPaths");
            }

            foreach(var searchPath in searchPaths)
            {
                RemoveFromSearchPath(searchPath);
            }
        }

        /// <summary>
        /// Clears the map without raising any event, so markups already opened in the markup
        /// repository stay listed.
        /// </summary>
        public void RemoveAll()
        {
            _markupFilePaths.Clear();
        }

        /// <summary>
        /// A folder that does not exist is silently ignored. Example: scanning C:\m holding
        /// matching files a and sub\b adds keys C:\m and C:\m\sub, and each key raises its
        /// directory event followed by its file event.
        /// </summary>
        public void AddFromSearchPath(string searchPath)
        {
            if(Directory.Exists(searchPath))
            {
                var searchLocation = new DirectoryInfo(searchPath);
                var fileExtensionSearch = "*" + GlobalConstants.Instance.SnapnSendFileExtension;
                // Searches every subfolder, so each match's own directory becomes the key rather
                // than searchPath.
                var files = searchLocation.GetFiles(fileExtensionSearch, SearchOption.AllDirectories);
                foreach(var fileNameInfo in files)
                {
                    // The key is added before the directory event fires, so a handler reading the
                    // map already sees the new empty list.
                    if(!_markupFilePaths.ContainsKey(fileNameInfo.DirectoryName))
                    {
                        _markupFilePaths.Add(fileNameInfo.DirectoryName, new List<string>());
                        
                        if(MarkupDirectoryAdded != null)
                        {
                            MarkupDirectoryAdded(this, new MarkupDirectoryAddedEventArgs(fileNameInfo.DirectoryName));
                        }
                        
                    }

                    // Names already known raise no event, which is what makes rescans harmless.
                    if(!_markupFilePaths[fileNameInfo.DirectoryName].Contains(fileNameInfo.Name))
                    {
                        _markupFilePaths[fileNameInfo.DirectoryName].Add(fileNameInfo.Name);
                        if(MarkupFilePathAdded != null)
                        {
                            // Passes the full path, which the markup repository opens and later
                            // matches against.
                            MarkupFilePathAdded(this, new MarkupFilePathAddedEventArgs(fileNameInfo.FullName));
                        }
                    }

                }
            }
        }

        /// <summary>
        /// For the folder itself and each stored subdirectory, its file events fire first, then the
        /// key is removed, then the directory event fires.
        /// </summary>
        public void RemoveFromSearchPath(string searchPath)
        {
            // If the folder is gone from disk, nothing is removed, even when keys for it remain.
            if(Directory.Exists(searchPath))
            {
                var searchLocation = new DirectoryInfo(searchPath);
                // Lists every subfolder on disk, including ones with no matches; those have no key
                // and are skipped below.
                var directoryList = new List<DirectoryInfo>(searchLocation.GetDirectories("*", SearchOption.AllDirectories));
                // The root goes first, so its own files are removed before those of its
                // subfolders.
                directoryList.Insert(0, searchLocation);

                // remove all the files first.
                foreach(var dirNameInfo in directoryList)
                {
                    if(_markupFilePaths.ContainsKey(dirNameInfo.FullName))
                    {
                        if(MarkupFilePathRemoved != null)
                        {
                            foreach(var markupFileName in _markupFilePaths[dirNameInfo.FullName])
                            {
                                // Rebuilds the full path from the key and stored name, so it
                                // matches the FullName that was reported on add.
                                MarkupFilePathRemoved(this, new MarkupFilePathRemovedEventArgs(dirNameInfo.FullName + Path.DirectorySeparatorChar + markupFileName));
                            }
                        }
                        _markupFilePaths.Remove(dirNameInfo.FullName);
                        if(MarkupDirectoryRemoved != null)
                        {
                            MarkupDirectoryRemoved(this, new MarkupDirectoryRemovedEventArgs(dirNameInfo.FullName));
                        }
                    }
                }
            }
        }

        public event EventHandler<MarkupFilePathAddedEventArgs> MarkupFilePathAdded;
        public event EventHandler<MarkupFilePathRemovedEventArgs> MarkupFilePathRemoved;


        public event EventHandler<MarkupDirectoryAddedEventArgs> MarkupDirectoryAdded;
        public event EventHandler<MarkupDirectoryRemovedEventArgs> MarkupDirectoryRemoved;
    }
}
