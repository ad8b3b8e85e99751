namespace ValvaRo.Synergy
{
    /// <summary>
    /// Where a Synergy location path points: the organisation's slug, the project and the folder ids.
    /// </summary>
    public class SynergyFolder
    {
        public SynergyFolder(string slug, string projectId, string folderId)
        {
            this.Slug = slug;
            this.ProjectId = projectId;
            this.FolderId = folderId;
        }

        public string Slug { get; private set; }

        public string ProjectId { get; private set; }

        public string FolderId { get; private set; }
    }
}
