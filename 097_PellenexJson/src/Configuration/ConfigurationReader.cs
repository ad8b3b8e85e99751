namespace Pellenex.Json.Configuration
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads settings from a JSON file by XPath-style paths: "//name" is the first property of that
    /// name at any depth, and each "/child" below it a property of the one before. Names match
    /// case-sensitively. A path that finds nothing gives the default.
    /// </summary>
    public abstract class ConfigurationReader
    {
        private readonly JToken document;

        protected ConfigurationReader(string path)
        {
            using (Stream input = File.OpenRead(path))
            {
                this.document = Read(input);
            }
        }

        protected ConfigurationReader(Stream input)
        {
            this.document = Read(input);
        }

        protected bool GetBooleanValue(string xpath, bool defaultValue)
        {
            JToken token = this.Find(xpath);
            return token == null ? defaultValue : token.Value<bool>();
        }

        protected char GetCharValue(string xpath, char defaultValue)
        {
            string value = this.GetStringValue(xpath, null);
            return string.IsNullOrEmpty(value) ? defaultValue : value[0];
        }

        protected string GetStringValue(string xpath, string defaultValue)
        {
            JToken token = this.Find(xpath);
            return token == null ? defaultValue : Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
        }

        protected int GetIntValue(string xpath, int defaultValue)
        {
            JToken token = this.Find(xpath);
            return token == null ? defaultValue : token.Value<int>();
        }

        /// <summary>The values of an array, or of a string split at the delimiter; none when absent.</summary>
        protected string[] GetStringValues(string xpath, char delimiter)
        {
            JToken token = this.Find(xpath);

            if (token == null)
            {
                return new string[0];
            }

            if (token is JArray array)
            {
                return array.Select(x => (string)x).ToArray();
            }

            return ((string)token).Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
        }

        private static JToken Read(Stream input)
        {
            using (var reader = new JsonTextReader(new StreamReader(input)))
            {
                return JToken.ReadFrom(reader);
            }
        }

        private JToken Find(string xpath)
        {
            string[] names = xpath.TrimStart('/').Split('/');
            JToken token = this.document.SelectTokens("$.." + names[0]).FirstOrDefault();

            for (int i = 1; i < names.Length && token != null; i++)
            {
                token = token[names[i]];
            }

            return token == null || token.Type == JTokenType.Null ? null : token;
        }
    }
}
