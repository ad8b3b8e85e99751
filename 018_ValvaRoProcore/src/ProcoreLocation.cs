/*
 * Mutable holder that pairs a folder path with the company, project and folder ids identifying it;
 * the constructor copies all four values without checks.
 */
namespace ValvaRo.Procore
{
    public class ProcoreLocation
    {
        public ProcoreLocation(string folderPath, string companyId, string projectId, string folderId)
        {
            this.FolderPath = folderPath;
            this.CompanyId = companyId;
            this.ProjectId = projectId;
            this.FolderId = folderId;
        }

        public string CompanyId { get; set; }
        public string FolderId { get; set; }
        public string FolderPath { get; set; }
        public string ProjectId { get; set; }
    }
}
