using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that a new document be created from a specific image file.
    /// </summary>
    public class RequestFileNewFromImageEvent : CompositePresentationEvent<string>
    {
    }
}
