/*
 * Converts strings to JSON, masking each lowercase letter that lies inside a word when the
 * registry flag is on. Reading returns the text unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MmSearch
{
    public class TextObfuscationConverter : JsonConverter<string>
    {
        private static bool jsonResultsFileObfuscationEnabled = false;
        public TextObfuscationConverter()
        {
            // Each new converter rereads the flag into the static field shared by all instances.
            MMSearchRegistry.ReadKey("JSONResultsFileObfuscationEnabled", ref jsonResultsFileObfuscationEnabled);
        }
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return (string)reader.Value;
        }
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            // A non-boundary on both sides keeps first and last characters, so Hello world becomes
            // H***o w***d; uppercase letters stay as they are.
            string str = jsonResultsFileObfuscationEnabled ? Regex.Replace(value, @"\B[a-z]\B",
                                                                     "*") : value;
            writer.WriteValue(str);
        }

        public static string Shuffle(string str)
        {
            Random r = new Random();
            return new string(str.ToCharArray().OrderBy(s => (r.Next(2) % 2) == 0).ToArray());
        }
    }
}
