/*
 * Builds a GUID-named path in the temp folder that keeps the input's extension, so "a.docx" yields
 * "<guid>.docx", and deletes files.
 */
using System;
using System.IO;

namespace ValvaRo.MIP
{
    public class Utils
    {
        public static string GetTempFilePath(string inputFilePath)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(inputFilePath));
        }

        public static void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }
    }
}
