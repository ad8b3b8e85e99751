using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that a file be opened
    /// </summary>
    public class RequestFileOpenEvent : CompositePresentationEvent<string>
    {
    }
}
