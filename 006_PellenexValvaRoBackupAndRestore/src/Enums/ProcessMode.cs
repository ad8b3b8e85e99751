namespace Pellenex.ValvaRo.BackupAndRestore.Enums
{
    /// <summary>
    /// Whether the wizard backs up or restores; invalid until one is chosen.
    /// </summary>
    public enum ProcessMode
    {
        InvalidMode,
        BackupMode,
        RestoreMode
    }
}
