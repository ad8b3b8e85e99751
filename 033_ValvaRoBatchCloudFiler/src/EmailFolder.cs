/*
 * Pairs a folder path with a list of email ids, which starts empty and is filled after
 * construction.
 */
using System.Collections.Generic;

namespace ValvaRo.BatchCloudFiler
{
    internal class EmailFolder
    {
        public string Path { get; set; }

        public List<string> EmailIdList { get; set; } = new List<string>();

        public EmailFolder(string path)
        {
            Path = path;
        }
    }
}
