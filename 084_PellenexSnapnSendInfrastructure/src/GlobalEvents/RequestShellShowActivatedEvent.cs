using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the shell window show top most.
    /// </summary>
    public class RequestShellShowActivatedEvent : CompositePresentationEvent<object>
    {
    }
}
