using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the file be saved.
    /// </summary>
    public class RequestFileSaveEvent : CompositePresentationEvent<object>
    {
    }
}
