using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the shell window show
    /// </summary>
    public class RequestShellShowEvent : CompositePresentationEvent<object>
    {
    }
}
