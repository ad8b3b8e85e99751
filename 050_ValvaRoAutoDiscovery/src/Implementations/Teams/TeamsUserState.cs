/*
 * Holds the start time and the counts of locations, created folders and error kinds for a Teams
 * discovery run; the properties only hold values.
 */
using System;

namespace ValvaRo.AutoDiscovery.Implementations.Teams
{
    internal class TeamsUserState
    {
        public DateTime StartTime { get; set; }

        public int LocationsDiscovered { get; set; }
        public int EmailFoldersCreated { get; set; }
        public int ChannelFoldersCreated { get; set; }
        public int NotFoundErrors { get; set; }
        public int BadGatewayErrors { get; set; }
        public int ForbiddenErrors { get; set; }
        public int AccessDeniedErrors { get; set; }
        public int OtherErrors { get; set; }
    }
}
