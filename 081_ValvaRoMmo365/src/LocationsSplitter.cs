using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.Mmo365
{
   // Result of splitting a raw locations-contents JSON string into SPO and non-SPO buckets.
   public sealed class LocationsSplitResult
      {
      // Compact JSON of the original contents with "locations" holding only SPO entries (settings preserved).
      public string SharePointLocationsJson { get; }

      // Compact JSON of { "locations": [...] } containing only non-SPO entries (or empty array).
      public string NonSharePointLocationsJson { get; }

      // True when the input had a top-level "settings" block.
      public bool HasSettings { get; }

      // Compact JSON of the original "settings" block, or null when HasSettings is false.
      public string SettingsJson { get; }

      public LocationsSplitResult(string sharePointLocationsJson, string nonSharePointLocationsJson,
          bool hasSettings, string settingsJson)
         {
         SharePointLocationsJson = sharePointLocationsJson;
         NonSharePointLocationsJson = nonSharePointLocationsJson;
         HasSettings = hasSettings;
         SettingsJson = settingsJson;
         }
      }

   // Parses and divides locations content.
   public static class LocationsSplitter
      {
      public static LocationsSplitResult Split(string locationsContentJson)
         {
         if (locationsContentJson == null)
            throw new ArgumentNullException(nameof(locationsContentJson));

         // Throws on malformed JSON or when the top level is not an object.
         var root = JObject.Parse(locationsContentJson);

         bool hasSettings = root.ContainsKey("settings");
         // Captured before "locations" is overwritten; a "settings" key holding JSON null still
         // sets HasSettings true.
         string extractedSettings = hasSettings ? SerialiseCompact(root["settings"]) : null;

         var sharePointArray = new JArray();
         var nonSharePointArray = new JArray();

         // A missing or non-array "locations" yields empty arrays in both results, and the SPO
         // result still gets a "locations" key.
         if (root["locations"] is JArray original)
            {
            foreach (var locToken in original)
               {
               JObject entryObj = locToken as JObject;
               bool hasSiteKey = entryObj != null && entryObj.ContainsKey("site");
               bool hasIdKey = entryObj != null && entryObj.ContainsKey("id");
               string idValue = hasIdKey ? entryObj["id"].Value<string>() : null;
               // An entry counts as non-SPO only if it is an object with an "id" key, no "site"
               // key, and an id that is not the empty string; everything else, including
               // non-objects and entries lacking "id", falls to the SPO bucket.
               bool isNonSharePoint = !hasSiteKey && hasIdKey
                                   && idValue != String.Empty;

               if (isNonSharePoint)
                  nonSharePointArray.Add(locToken);
               else
                  sharePointArray.Add(locToken);
               }
            }

         // Rebuild full contents JSON in place for SPO (settings preserved verbatim).
         root["locations"] = sharePointArray;
         // Serialised after the reassignment so the output keeps every other top-level key,
         // including settings, with "locations" replaced.
         string spoContentsJson = SerialiseCompact(root);

         // Build non-SPO-only contents JSON.
         var nonSpoContents = new JObject { ["locations"] = nonSharePointArray };
         string nonSpoContentsJson = SerialiseCompact(nonSpoContents);

         return new LocationsSplitResult(spoContentsJson, nonSpoContentsJson, hasSettings, extractedSettings);
         }

      static string SerialiseCompact(JToken token)
         {
         return token.ToString(Formatting.None);
         }
      }
   }
