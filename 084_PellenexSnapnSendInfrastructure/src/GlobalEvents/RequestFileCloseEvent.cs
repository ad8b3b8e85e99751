using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the application close the current document.
    /// </summary>
    public class RequestFileCloseEvent : CompositePresentationEvent<object>
    {
    }
}
