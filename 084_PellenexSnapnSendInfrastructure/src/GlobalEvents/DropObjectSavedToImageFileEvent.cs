using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that the drop object was saved to an image file
    /// </summary>
    public class DropObjectSavedToImageFileEvent : CompositePresentationEvent<string>
    {
    }
}
