using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that a screen capture was saved to the image file with the given path.
    /// </summary>
    public class ScreenCaptureSavedToImageFileEvent : CompositePresentationEvent<string>
    {
    }
}
