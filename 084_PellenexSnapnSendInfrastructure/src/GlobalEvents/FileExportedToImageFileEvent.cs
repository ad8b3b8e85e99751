using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that the file was exported to an image file
    /// </summary>
    public class FileExportedToImageFileEvent : CompositePresentationEvent<string>
    {
    }
}
