/*
 * Loads and stores Settings as JSON under local app data. Initialize must run before Read, so that
 * the folder exists and a default file is present. The default has empty site URL and library
 * lists and a batch size of 100. An existing file is never overwritten by Initialize. Write
 * replaces the whole file with the given object.
 */
using ValvaRo.Sharepoint.MetadataPopulator.Models;
using Newtonsoft.Json;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValvaRo.Sharepoint.MetadataPopulator.Managers
{
    public class SettingsManager
    {
        private readonly string filePath = Environment.ExpandEnvironmentVariables(@"%localappdata%\ValvaRo\Data\SharepointMetadataPopulator\settings.json");
        public SettingsManager()
        {
        }

        public void Initialize()
        {
            CreateDirectoryIfRequired();
            CreateFileIfRequired();
            Logger.Instance.Log("Using settings file", filePath, ReportLevelType.Information);
        }

        public Settings Read()
        {
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(filePath));
        }

        public void Write(Settings settings)
        {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(settings));
        }

        private void CreateDirectoryIfRequired()
        {
            // Creating a folder that already exists does nothing, so this is safe to repeat on
            // every start.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        private void CreateFileIfRequired()
        {
            if (!File.Exists(filePath))
            {
                Settings settings = new Settings { SiteUrls = new List<string>(), DocumentLibraries = new List<string>(), BatchSize = 100 };
                File.WriteAllText(filePath, JsonConvert.SerializeObject(settings));
            }
        }
    }
}
