using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the application exit
    /// </summary>
    public class RequestApplicationExitEvent : CompositePresentationEvent<object>
    {
    }
}
