using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the shell window hide
    /// </summary>
    public class RequestShellHideEvent : CompositePresentationEvent<object>
    {
    }
}
