/*
 * Writes strings to JSON, masking email addresses when a registry flag is set, and reads them back
 * unchanged. The flag is read once in the static constructor, so later changes to the setting are
 * not seen by the running program.
 */
using System;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace MmSearch
{
    public class EmailObfuscationConverter : JsonConverter<string>
    {
         private static bool jsonResultsFileObfuscationEnabled = false;
        
        static EmailObfuscationConverter()
        {
            MMSearchRegistry.ReadKey("JSONResultsFileObfuscationEnabled",
                                     ref jsonResultsFileObfuscationEnabled);
        }
        
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return (string)reader.Value;
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
           string str = jsonResultsFileObfuscationEnabled ? Regex.Replace(value, @"(?<=[\w]{1})[\w-\._\+%\\]*(?=[\w]{1}@)|(?<=@[\w]{1})[\w-_\+%]*(?=\.)",
                                                                        match =>
                                                                        {
                                                                            return new string('*', match.Length);
                                                                        }) : value;
            writer.WriteValue(str);
        }
    }
}
