/*
 * Redacts secrets in a JSON payload. The text is parsed, objects and arrays are walked
 * recursively, and each string value under a sensitive property name is replaced by a fixed
 * marker. Text that fails to parse is returned unchanged, and a null argument throws.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.Mmo365
{
    public static class DiagnosticPayloadRedactor
    {
        private const string RedactedValue = "***REDACTED***";

        /// <summary>
        /// Names are matched ignoring case, so "ApiKey" and "GRAPHTOKEN" are both redacted.
        /// </summary>
        private static readonly HashSet<string> SensitivePropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "graphtoken",
            "apikey"
        };

        public static string Redact(string payloadJson)
        {
            if (payloadJson == null)
            {
                throw new ArgumentNullException(nameof(payloadJson));
            }

            JToken token;
            try
            {
                token = JToken.Parse(payloadJson);
            }
            catch (JsonException)
            {
                return payloadJson;
            }

            RedactToken(token);
            // The output is re-serialized compactly, so whitespace changes even when nothing was
            // redacted.
            return token.ToString(Formatting.None);
        }

        private static void RedactToken(JToken token)
        {
            if (token is JObject jobject)
            {
                foreach (JProperty property in jobject.Properties())
                {
                    // Only string values are replaced. An object or array under a sensitive name
                    // is searched deeper, and a number there is kept as is. For example,
                    // {"ApiKey":{"apikey":"x"}} redacts only the inner string.
                    if (SensitivePropertyNames.Contains(property.Name) && property.Value.Type == JTokenType.String)
                    {
                        property.Value = RedactedValue;
                    }
                    else
                    {
                        RedactToken(property.Value);
                    }
                }
            }
            else if (token is JArray jarray)
            {
                foreach (JToken child in jarray)
                {
                    RedactToken(child);
                }
            }
        }
    }
}
