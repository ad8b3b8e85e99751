/*
 * Holds counters, a start time and a total elapsed figure for a user-cache discovery run. It has
 * no logic, so each value is whatever its caller assigns.
 */
using ValvaRo.AutoDiscovery.DataComponents;
using ValvaRo.AutoDiscovery.Utilities;
using ValvaRo.SharePoint.REST;
using Pellenex.ProjectWise;
using System;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    internal class ProjectWiseUserCacheUserState
    {
        public DateTime StartTime { get; set; }
        public int UsersDiscovered { get; set; }
        public int GroupsDiscovered { get; set; }
        public int AccessListsDiscovered { get; set; }
        public int AccessListsProcessed { get; set; }
        public double TotalTimeElapsed { get; set; }
    }
}
