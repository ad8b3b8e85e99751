// A 4Projects document status.
using System;

namespace FourProjectsAPI.DocumentService
{
    public class StatusItem
    {
        public Guid ContextID { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string FullPath { get; set; }
    }
}
