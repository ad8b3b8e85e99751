/*
 * Loads the column-name mapping from a fixed JSON file under the local application data folder, or
 * builds a default mapping when that file is absent. InitialiseProperties checks FileExists, calls
 * Read, then walks each public string property of the settings type by reflection, so a new string
 * property joins both paths with no change here.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace ValvaRo.Sharepoint.MetadataPopulator.Managers
{
    public static class CustomColumnSettingsManager
    {
        /// <summary>
        /// The environment variable is expanded once, when the class is first used, so the path
        /// stays fixed for the process.
        /// </summary>
        private static readonly string filePath = Environment.ExpandEnvironmentVariables(@"%localappdata%\ValvaRo\Data\SharepointMetadataPopulator\CustomColumnSettings.json");
        public static bool FileExists()
        {
            return File.Exists(filePath) && Path.GetExtension(filePath).Equals(".json", StringComparison.OrdinalIgnoreCase);
        }

        public static Models.CustomColumnSettings Read()
        {
            // Throws if the file is missing or the JSON is malformed; a file holding just null
            // yields null, which InitialiseProperties rejects.
            return JsonConvert.DeserializeObject<Models.CustomColumnSettings>(File.ReadAllText(filePath));
        }

        public static Models.CustomColumnSettings InitialiseProperties()
        {
            var settings = new Models.CustomColumnSettings();
            if (FileExists())
            {
                settings = Read();
                if (settings == null)
                {
                    throw new InvalidOperationException("CustomColumnSettings.json is invalid.");
                }
                // Reset any empty string properties to empty string
                var properties = typeof(Models.CustomColumnSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (var property in properties)
                {
                    if (property.PropertyType == typeof(string))
                    {
                        var value = property.GetValue(settings) as string;
                        // When the file exists, a column it leaves out or sets to null ends up as
                        // an empty string, not as the property-name default.
                        if (value == null || string.IsNullOrEmpty(value))
                        {
                            property.SetValue(settings, string.Empty);
                        }
                    }
                }
            }
            else
            {
                // Set each property to its name as default
                var properties = typeof(Models.CustomColumnSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (var property in properties)
                {
                    if (property.PropertyType == typeof(string))
                    {
                        // With no file, each column defaults to its own property name, so
                        // EmSubject holds "EmSubject".
                        property.SetValue(settings, property.Name);
                    }
                }
            }
            return settings;
        }
    }
}
