namespace Pellenex.ValvaRo.BackupAndRestore.Enums
{
    /// <summary>
    /// The messages the wizard's parts send one another through the mediator.
    /// </summary>
    public enum MediatorMessage
    {
        LaunchApplication,
        CloseBackupRestoreView,
        GoToPreviousPage,
        GoToNextPage,
        RunExportOrImportProcess,
        CancelProcess,
        UpdateCount,
        TotalCount,
        ProcessComplete,
        UpdateProcessMode,
        UpdateExportFilePath,
        UpdateImportFilePath,
        UpdateExportPassword,
        UpdateImportPassword
    }
}
