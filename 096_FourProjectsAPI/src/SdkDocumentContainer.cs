// A 4Projects folder (document container) and its default document status.
using System;
using FourProjectsAPI.DocumentService;
using Newtonsoft.Json;

namespace FourProjectsAPI
{
    public class SdkDocumentContainer
    {
        public enum IDType
        {
            ContainerID
        }

        public SdkDocumentContainer(Guid id, IDType idType, string token)
        {
            DefaultStatus = ServiceClient.Call<SdkDocumentContainer>("Container/Get", new { ID = id }, token).DefaultStatus;
        }

        [JsonConstructor]
        private SdkDocumentContainer()
        {
        }

        public StatusItem DefaultStatus { get; set; }
    }
}
