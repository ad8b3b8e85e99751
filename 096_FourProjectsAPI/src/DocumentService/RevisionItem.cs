// A revision of a 4Projects document, with its status and the statuses it may take.
using System;

namespace FourProjectsAPI.DocumentService
{
    public class RevisionItem
    {
        public Guid ID { get; set; }

        public StatusItem Status { get; set; }

        public StatusItem[] AvailableStatuses { get; set; }
    }
}
