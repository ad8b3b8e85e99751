// Detail of a 4Projects service fault (FaultException<FaultInfo>), carrying the service's error number.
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
