using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request the file be emailed as an attachment
    /// </summary>
    public class RequestFileEmailEvent : CompositePresentationEvent<EmailType>
    {
    }
}
