using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that the file was opened.
    /// </summary>
    public class FileOpenedEvent : CompositePresentationEvent<Markup>
    {
    }
}
