namespace Pellenex.Wpf.Themes.CustomControls.MessageBox
{
    /// <summary>
    /// Icon shown in a <see cref="CustomMessageBox"/>; the values are those of System.Windows.MessageBoxImage.
    /// </summary>
    public enum MessageBoxIcon
    {
        None = 0,
        Error = 16,
        Stop = 16,
        Question = 32,
        Warning = 48,
        Information = 64,
    }
}
