/*
 * Reads the Office user name stored under the current user's registry hive and returns it as a
 * serialized InfoResponse.
 */
using ValvaRo.ElectronSearch.Core.Models;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core
{
    internal class InfoManager
    {
        public string Info(string requestString)
        {
            var request = JsonConvert.DeserializeObject<InfoRequest>(requestString);
            // GetValue yields null for a missing key or value, so ToString throws instead of
            // producing an empty name.
            string registryKeyValue = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\Common\UserInfo", "UserName", null).ToString();
            var response = new InfoResponse(registryKeyValue);
            return JsonConvert.SerializeObject(response);
        }
    }
}
