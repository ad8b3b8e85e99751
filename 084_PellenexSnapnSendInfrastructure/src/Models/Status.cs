namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// The review state of a markup or of one change to it.
    /// </summary>
    public enum Status
    {
        NoStatus,
        Created,
        Approved,
        Rejected,
        AcceptNoted,
        AcceptAmend
    }
}
