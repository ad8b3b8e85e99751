using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request editing markup in the markup editor.
    /// </summary>
    public class RequestEditMarkupEvent : CompositePresentationEvent<Markup>
    {
    }
}
