// Stands in for the Gainsight PX SDK's account record (GainsightPX.Model.Account).
namespace GainsightPX.Model
{
    public class Account
    {
        public Account(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Name { get; set; }
    }
}
