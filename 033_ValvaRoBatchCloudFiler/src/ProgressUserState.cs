/*
 * Holds six integer counters for emails and folders, each zero until set, so progress can be
 * reported as one object.
 */
namespace ValvaRo.BatchCloudFiler
{
    internal class ProgressUserState
    {
        public int EmailsTotalCount { get; set; }
        public int EmailsSucceededCount { get; set; }
        public int EmailsFailedCount { get; set; }
        public int EmailsProcessedCount { get; set; }
        public int FoundFolders { get; set; }
        public int FoundEmails { get; set; }
    }
}
