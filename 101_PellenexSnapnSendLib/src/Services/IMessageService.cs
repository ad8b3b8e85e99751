namespace Pellenex.SnapnSendLib.Services
{
    /// <summary>
    /// Tells the user something: an information, a warning or an error.
    /// </summary>
    public interface IMessageService
    {
        void ShowMessage(string message);

        void ShowWarning(string message);

        void ShowError(string message);
    }
}
