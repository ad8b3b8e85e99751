// Stands in for Outlook's PropertyAccessor (Microsoft.Office.Interop.Outlook.PropertyAccessor): MAPI
// properties of an item, recipient or attachment by schema name. Tags of properties the object itself
// holds (subject, sender, entry IDs ...) read and write that object; any other property is kept as
// set. A property that is not there gives MAPI_E_NOT_FOUND, as in Outlook.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _PropertyAccessor
    {
        dynamic GetProperty(string SchemaName);

        /// <summary>The item, recipient or attachment the accessor belongs to.</summary>
        object Parent { get; }

        void SetProperty(string SchemaName, object Value);

        void DeleteProperty(string SchemaName);

        string BinaryToString(object Value);
    }

    public interface PropertyAccessor : _PropertyAccessor
    {
    }

    public class PropertyAccessorClass : PropertyAccessor
    {
        internal const string ProptagSchema = "http://schemas.microsoft.com/mapi/proptag/";

        /// <summary>PS_INTERNET_HEADERS: named properties that travel as internet headers.</summary>
        internal const string InternetHeadersSchema = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

        private readonly Dictionary<int, (Func<object> get, Action<object> set)> held;

        private readonly Dictionary<string, object> set = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal PropertyAccessorClass(Dictionary<int, (Func<object> get, Action<object> set)> held)
        {
            this.held = held;
        }

        /// <summary>Properties set through this accessor, by schema name.</summary>
        internal IEnumerable<KeyValuePair<string, object>> SetProperties => set;

        public object Parent { get; internal set; }

        public object GetProperty(string SchemaName)
        {
            if (TryHeld(SchemaName, out var property) && property.get != null)
            {
                return property.get() ?? throw NotFound(SchemaName);
            }
            if (set.TryGetValue(SchemaName, out object value))
            {
                return value;
            }
            throw NotFound(SchemaName);
        }

        public void SetProperty(string SchemaName, object Value)
        {
            if (TryHeld(SchemaName, out var property))
            {
                if (property.set == null)
                {
                    throw new COMException("The property " + SchemaName + " cannot be set.", unchecked((int)0x80070005));
                }
                property.set(Value);
                return;
            }
            set[SchemaName] = Value;
        }

        public void DeleteProperty(string SchemaName)
        {
            if (!set.Remove(SchemaName))
            {
                throw NotFound(SchemaName);
            }
        }

        public string BinaryToString(object Value)
        {
            var bytes = Value as byte[] ?? throw new COMException("The value is not binary.", unchecked((int)0x80070057));
            var text = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                text.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>The 16-bit property ID of a proptag schema name, or -1.</summary>
        internal static int PropertyId(string schemaName)
        {
            if (schemaName != null && schemaName.StartsWith(ProptagSchema + "0x", StringComparison.OrdinalIgnoreCase) && schemaName.Length >= ProptagSchema.Length + 6
                && int.TryParse(schemaName.Substring(ProptagSchema.Length + 2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int id))
            {
                return id;
            }
            return -1;
        }

        internal static byte[] HexToBinary(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return null;
            }
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        private bool TryHeld(string schemaName, out (Func<object> get, Action<object> set) property)
        {
            property = default;
            int id = PropertyId(schemaName);
            return id >= 0 && held.TryGetValue(id, out property);
        }

        private static COMException NotFound(string schemaName)
        {
            return new COMException("The property \"" + schemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
        }
    }
}
