// Stands in for the 4Projects (Viewpoint) API client's STS service fault detail (FourProjectsAPI.STSService.FaultInfo):
// the detail of a FaultException<FaultInfo>, carrying the service's error number.
using System.Runtime.Serialization;

namespace FourProjectsAPI.STSService
{
    [DataContract]
    public class FaultInfo
    {
        [DataMember]
        public int Number { get; set; }
    }
}
