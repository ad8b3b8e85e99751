using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that the file was saved to the repository
    /// </summary>
    public class FileSavedToRepositoryEvent : CompositePresentationEvent<string>
    {
    }
}
