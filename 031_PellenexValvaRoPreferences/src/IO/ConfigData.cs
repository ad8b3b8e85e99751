/*
 * Holds the single process-wide table of configuration entries keyed by name. FlushKeys logs and
 * empties it. AddOrUpdateConfigItem inserts a new key or replaces the entry stored under an
 * existing one, so the last call for a key wins.
 */
namespace Pellenex.ValvaRo.Preferences.IO
{
    using System.Collections.Generic;

    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Preferences.Logger;

    public static class ConfigData
    {
        private static Dictionary<string, ConfigKeyValuePair> keyvaluePairs = new Dictionary<string, ConfigKeyValuePair>();

        public static Dictionary<string, ConfigKeyValuePair> KeyValuePairs
        {
            get
            {
                return keyvaluePairs;
            }
        }

        public static void FlushKeys()
        {
            PreferencesLogger.Instance.Log("Clearing keys-values in ConfiData class", string.Empty, ReportLevelType.Details);
            keyvaluePairs.Clear();
        }

        public static void AddOrUpdateConfigItem(string key, ConfigKeyValuePair configItem)
        {
            if (!KeyValuePairs.ContainsKey(key))
            {
                KeyValuePairs.Add(key, configItem);
            }
            else
            {
                KeyValuePairs[key] = configItem;
            }
        }
    }
}
