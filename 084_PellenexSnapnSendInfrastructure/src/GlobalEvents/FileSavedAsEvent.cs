using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that the file was saved using the save as command
    /// </summary>
    public class FileSavedAsEvent : CompositePresentationEvent<Markup>
    {
    }
}
