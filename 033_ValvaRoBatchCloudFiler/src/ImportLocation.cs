/*
 * Holds an import location string; GetJsonData throws NotImplementedException unless a subclass
 * overrides it.
 */
namespace ValvaRo.BatchCloudFiler
{
    public class ImportLocation
    {
        public string Location { get; set; }

        public virtual string GetJsonData()
        {
            throw new System.NotImplementedException();
        }
    }
}
