using Microsoft.Practices.Composite.Presentation.Events;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that application settings be edited
    /// </summary>
    public class RequestEditSettingsEvent : CompositePresentationEvent<object>
    {
    }
}
