/*
 * Data holder used for both e-mail documents and folders: documents get a size and folder id,
 * while folders get a guid and a ReadOnly flag, which is null when unknown.
 */
using System;

namespace Pellenex.ValvaRo.ProjectWise
{
    public class ProjectWiseItem
    {
        public string ProjectWiseItemName { get; set; }
        public string ProjectWiseFolderName { get; set; }
        public string ProjectWiseItemFullPath { get; set; }
        public int ItemSize { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public int ProjectWiseId { get; set; }
        public bool? ReadOnly { get; set; }
        public int ProjectWiseFolderId { get; set; }
        public bool IsFolder { get; set; }
        public string ProjectWiseGuid { get; set; }
    }
}
