/*
 * Stores preference values as one JSON file per key under the user's local app data folder,
 * reading and writing them on behalf of JSON requests. Both paths build the file name from the key
 * and reject names containing invalid file-name characters. Both also parse the JSON to validate
 * it before returning or saving it.
 */
using ValvaRo.ElectronSearch.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace ValvaRo.ElectronSearch.Core
{
    public class PreferencesManager
    {
        private readonly string preferencesDir = Environment.ExpandEnvironmentVariables(@"%localappdata%\ValvaRo\Data\ElectronSearch\Preferences");

        public string Read(string requestString)
        {
            var request = JsonConvert.DeserializeObject<PreferencesReadRequest>(requestString);
            var response = new PreferencesReadResponse(ReadPreferencesFromFile(request));
            return JsonConvert.SerializeObject(response);
        }

        public string Write(string requestString)
        {
            var request = JsonConvert.DeserializeObject<PreferencesWriteRequest>(requestString);
            WritePreferencesToFile(request);
            var response = new PreferencesWriteResponse();
            return JsonConvert.SerializeObject(response);
        }

        private string ReadPreferencesFromFile(PreferencesReadRequest request)
        {
            var fileName = request.Key + ".json";
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                throw new Exception("Invalid key:  " + request.Key);
            var filePath = Path.Combine(preferencesDir, fileName);
            // A key that was never written yields an empty string instead of an exception, and a
            // whitespace-only file is treated the same way below.
            if (!File.Exists(filePath))
                return String.Empty;
            using (var reader = new StreamReader(filePath))
            {
                var valueJson = reader.ReadToEnd();
                if (String.IsNullOrWhiteSpace(valueJson))
                    return String.Empty;
                // validate if valid JSON (throws exception otherwise)
                JToken.Parse(valueJson);
                return valueJson;
            }
        }

        private void WritePreferencesToFile(PreferencesWriteRequest request)
        {
            var fileName = request.Key + ".json";
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                throw new Exception("Invalid key:  " + request.Key);
            // The folder is created on the first write, since reads never create it.
            if (!Directory.Exists(preferencesDir))
                Directory.CreateDirectory(preferencesDir);
            var filePath = Path.Combine(preferencesDir, fileName);
            string valueJson = request.ValueJson;
            // validate if valid JSON (throws exception otherwise)
            JToken.Parse(valueJson);
            // Validation happens before this point because opening with append set to false
            // truncates any existing file, so invalid JSON leaves the previous value intact.
            using (var writer = new StreamWriter(filePath, false))
                writer.Write(valueJson);
        }

    }
}
