using Microsoft.Practices.Composite.Presentation.Events;
using System.Collections.Generic;

namespace Pellenex.SnapnSend.Infrastructure.GlobalEvents
{
    /// <summary>
    /// The event to request that images be edited in the editor.
    /// </summary>
    public class RequestEditImagesEvent : CompositePresentationEvent<IList<string>>
    {
    }
}
