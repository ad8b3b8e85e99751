using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that the screen capture completed
    /// </summary>
    public class ScreenCaptureCompletedEvent : CompositePresentationEvent<object>
    {
    }
}
