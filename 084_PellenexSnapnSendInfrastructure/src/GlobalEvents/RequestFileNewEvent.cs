using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that a new file be created in the workspace
    /// </summary>
    public class RequestFileNewEvent : CompositePresentationEvent<object>
    {
    }
}
