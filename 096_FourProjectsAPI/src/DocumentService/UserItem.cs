// A 4Projects user as the Document service carries it (owner, creator).
using System;

namespace FourProjectsAPI.DocumentService
{
    public class UserItem
    {
        public Guid ID { get; set; }

        public string JobTitle { get; set; }

        public string Name { get; set; }

        public string Organisation { get; set; }

        public string ProfileName { get; set; }
    }
}
