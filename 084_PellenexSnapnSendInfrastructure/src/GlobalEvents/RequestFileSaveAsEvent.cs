using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the file be saved as the specified filename.
    /// </summary>
    public class RequestFileSaveAsEvent : CompositePresentationEvent<object>
    {
    }
}
