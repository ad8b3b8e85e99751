/*
 * Pairs an integer ID with an unsigned access mask, written to JSON under the short keys "i" and
 * "m".
 */
using Newtonsoft.Json;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    public class EntityAccess
    {
        public EntityAccess() { }

        public EntityAccess(int id, uint access)
        {
            ID = id;
            AccessMask = access;
        }
        [JsonProperty("i")] public int ID { get; private set; }
        [JsonProperty("m")] public uint AccessMask { get; private set; }
    }
}
