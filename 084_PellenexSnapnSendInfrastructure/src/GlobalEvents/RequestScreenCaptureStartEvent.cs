using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to ask for a screen capture to start.
    /// </summary>
    public class RequestScreenCaptureStartEvent : CompositePresentationEvent<object>
    {
    }
}
