// Outcome of a 4Projects API operation.
using System;

namespace FourProjectsAPI
{
    public class SdkResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public Guid ObjectID { get; set; }

        public object ResultObject { get; set; }
    }
}
