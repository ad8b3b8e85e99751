namespace Pellenex.SnapnSend.Infrastructure
{
    /// <summary>
    /// What Snap'n'Send does when it starts; the number is its first command-line argument.
    /// </summary>
    public enum StartupMode
    {
        StartApplication,
        Screenshot,
        Settings
    }
}
