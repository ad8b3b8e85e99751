/*
 * Wraps a Graph client as a SetupLevel whose Name is simply the level string passed in.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    internal class SetupLevelUnknown : SetupLevel
    {
        public SetupLevelUnknown(GraphServiceClient graphServiceClient, string unknowLevel) : base(graphServiceClient)
        {
            Name = unknowLevel;
        }
    }
}
