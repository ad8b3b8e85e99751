using System.IO;
using Pellenex.ValvaRo.SharePoint.Base.Properties;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Provides Utility methods to work with File Path and Folder Path
    /// </summary>
    public class FilePathUtility
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of FilePathUtility
        /// </summary>
        private FilePathUtility()
        {
        }
        #endregion

        #region Internal Enums
        /// <summary>
        /// Used to represent FilePath type
        /// </summary>
        internal enum FilePathType
        {
            /// <summary>
            /// Represents an Invalid Path
            /// </summary>
            Invalid,

            /// <summary>
            /// Represents a file path
            /// </summary>
            File,

            /// <summary>
            /// Represents a directory path
            /// </summary>
            Directory
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Method that is used to determine whether the supplied directory path is valid or not
        /// </summary>
        /// <param name="folderPath">Directory path whose existence is to be verified</param>
        /// <exception cref="PellenexSharePointException">Thrown when the supplied directory path is invalid</exception>
        public static void ValidateDirectoryPath(string folderPath)
        {
            // Only an existing directory passes. A missing path, a null or empty path, or an
            // existing file throws, with the path appended to the message.
            if (GetSystemPathType(folderPath) != FilePathType.Directory)
            {
                throw new PellenexSharePointException(Resources.ERROR_INVALID_DESTINATION_PATH + "\n" + folderPath);
            }
        }

        /// <summary>
        /// Method that is used to determine whether the supplied file path is valid or not
        /// </summary>
        /// <param name="filePath">File path whose existence is to be verified</param>
        /// <exception cref="PellenexSharePointException">Thrown when the supplied file path is invalid</exception>
        public static void ValidateFilePath(string filePath)
        {
            // Only an existing file passes. A directory with that name fails.
            if (GetSystemPathType(filePath) != FilePathType.File)
            {
                throw new PellenexSharePointException(Resources.ERROR_INVALID_FILENAME_PATH + "\n" + filePath);
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Method that is used to decide whether the supplied file path is a file or directory or invalid
        /// </summary>
        /// <param name="filePath">Path to be validated</param>
        /// <returns>Decision of whether the path is a file or directory or invalid</returns>
        internal static FilePathType GetSystemPathType(string filePath)
        {
            // The start value is overwritten in every branch below.
            FilePathType result = FilePathType.Invalid;

            // Files are checked first. File.Exists and Directory.Exists return false instead of
            // throwing for null, empty or malformed paths and for paths the caller cannot read, so
            // all of these come out as Invalid.
            if(File.Exists(filePath))
            {
                result = FilePathType.File;
            }
            else if(Directory.Exists(filePath))
            {
                result =FilePathType.Directory;
            }
            else
            {
                result = FilePathType.Invalid;
            }

            return result;
        }
        #endregion Private Methods
    }
}
