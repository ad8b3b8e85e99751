// Stands in for the Gainsight PX SDK's user record (GainsightPX.Model.User).
using System.Collections.Generic;

namespace GainsightPX.Model
{
    public class User
    {
        public User(string pxUserId)
        {
            PXUserId = pxUserId;
        }

        public string PXUserId { get; }
        public string Email { get; set; }
        public Dictionary<string, object> CustomAttributes { get; set; }
    }
}
