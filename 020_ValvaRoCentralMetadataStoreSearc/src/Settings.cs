/*
 * Persists the last scan time and last export index as JSON in a per-user file. Read falls back to
 * defaults on any failure, and Write creates the folder before overwriting the file.
 */
using System;
using System.Linq;

using Newtonsoft.Json;

namespace ValvaRo.CentralMetadataStore.SearchUtilities
{
    public class Settings
    {
        private static readonly string settingsFilePath;
        static Settings()
        {
            // Expanded once per process in the static constructor; %localappdata% resolves to the
            // current user's local application data folder.
            settingsFilePath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables(@"%localappdata%\ValvaRo\Data\CentralMetadataStore\"), @"settings.json");
        }

        public DateTime LastScannedTime { get; set; }
        public long LastExportIndex { get; set; }

        /// <summary>
        /// A missing, unreadable or malformed file is logged and yields DateTime.MinValue and index
        /// 0, the earliest possible time and the first index.
        /// </summary>
        public static Settings Read()
        {
            try
            {
                string json = System.IO.File.ReadAllText(settingsFilePath);
                return JsonConvert.DeserializeObject<Settings>(System.IO.File.ReadAllText(settingsFilePath));
            }
            catch(Exception ex)
            {
                Logger.Instance.Log("Error reading settings from file. Will use defaults.", ex);
                return new Settings
                {
                    LastScannedTime = DateTime.MinValue,
                    LastExportIndex = 0
                };
            }
        }

        public static void Write(Settings settings)
        {
            // CreateDirectory does nothing when the folder already exists, and WriteAllText
            // replaces any previous file.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(settingsFilePath));
            string json = JsonConvert.SerializeObject(settings);
            System.IO.File.WriteAllText(settingsFilePath, json);
        }
    }
}
