using System;
using System.IO;

namespace Pellenex.ValvaRo.FilingUI.IO
{
    /// <summary>
    /// File accessibility helper class
    /// </summary>
    public static class FileAccessibility
    {
        /// <summary>
        /// Method to check whether the file can be read by reading its stream
        /// </summary>
        /// <param name="filePath">File absolute path</param>
        /// <returns>Returns if the file is readable</returns>
        public static bool IsFileReadable(string filePath)
        {
            StreamReader stream = null;
            bool isFileReadable = false;

            // File not exists, ignore
            if (!File.Exists(filePath))
            {
                // A missing file is reported as unreadable without trying to open it.
                return false;
            }

            try
            {
                // Try to read the stream of the file
                stream = new StreamReader(filePath);
                isFileReadable = true;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                isFileReadable = false;
            }
            finally
            {
                // close the connection
                if (stream != null)
                {
                    // The reader is closed on every path, so the check never keeps a handle on the
                    // file.
                    stream.Close();
                }
            }

            return isFileReadable;
        }

        /// <summary>
        /// Method to check whether the directoryPath can be accessed
        /// </summary>
        /// <param name="directoryPath">Directory Path</param>
        /// <returns>Returns if the directory path is accessible</returns>
        public static bool IsDirectoryReadable(string directoryPath)
        {
            bool isReadable = false;

            // Directory not exists, ignore
            if (!Directory.Exists(directoryPath))
            {
                // A missing directory is reported as not readable.
                return false;
            }

            try
            {
                // Try to read the attribute
                DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
                // The result is true when the attributes can be read and show a directory; a
                // denied read ends in the catch below.
                isReadable = (directoryInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
            }
            catch (UnauthorizedAccessException)
            {
                isReadable = false;
            }

            return isReadable;
        }

        /// <summary>
        /// Checks and creates the directory recursively if it does not exists
        /// </summary>
        /// <param name="directoryName">Absolute path of the directory</param>
        /// <returns>Result indicating whether the operation succeeded</returns>
        public static bool CheckAndCreateDirectoryRecursive(string directoryName)
        {
            // Not valid path
            if (string.IsNullOrEmpty(directoryName))
            {
                // A null or empty path ends the recursion with failure.
                return false;
            }

            // Directory already exists
            if (Directory.Exists(directoryName))
            {
                return true;
            }

            // Directory missing and this is root drive
            if (Path.GetPathRoot(directoryName) == directoryName)
            {
                // The recursion stops at the drive root. A missing root, such as an absent drive
                // letter, cannot be created, so the whole chain fails.
                return false;
            }

            // Directory is missing, create it
            bool result = CheckAndCreateDirectoryRecursive(Path.GetDirectoryName(directoryName));
            if (result)
            {
                Directory.CreateDirectory(directoryName);
            }

            return result;
        }
    }
}
