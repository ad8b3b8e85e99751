/*
 * Reads the registry value named by a JSON request, whose key is a full path beginning with a root
 * hive, and returns its text as a serialized RegistryReadResponse.
 */
using ValvaRo.ElectronSearch.Core.Models;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core
{
    internal class RegistryManager
    {
        public string Read(string requestString)
        {
            var request = JsonConvert.DeserializeObject<RegistryReadRequest>(requestString);
            string registryKeyValue = Registry.GetValue(request.KeyName, request.ValueName, null).ToString();
            var response = new RegistryReadResponse(registryKeyValue);
            return JsonConvert.SerializeObject(response);
        }
    }
}
