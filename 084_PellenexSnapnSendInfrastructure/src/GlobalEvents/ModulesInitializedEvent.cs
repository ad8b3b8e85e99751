using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to notify interested parties that the modules have been initialized
    /// </summary>
    public class ModulesInitializedEvent : CompositePresentationEvent<object>
    {
    }
}
