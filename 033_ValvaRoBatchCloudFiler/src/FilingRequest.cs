/*
 * Serializes the object's public properties through Json.NET into one line of JSON with no
 * indentation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.BatchCloudFiler
{
    class FilingRequest
    {
        public string GetJSONString()
        {

            return JToken.FromObject(this).ToString(Formatting.None);
        }
    }
}
