using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that the file be exported to desired format.
    /// </summary>
    public class RequestFileExportEvent : CompositePresentationEvent<ExportType>
    {
    }
}
