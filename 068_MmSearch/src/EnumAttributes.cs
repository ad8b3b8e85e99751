using System;
using System.ComponentModel;

namespace MmSearch
{
    /// <summary>
    /// Extensions methods for enums with attributes.
    /// </summary>
    public class EnumAttributes
    {
        /// <summary>
        /// Return the description of a specific enum.
        /// </summary>
        /// <param name="value">The enumeration to obtain the description for.</param>
        /// <returns>The description of the supplied enum or the name of the enum if no description is available.</returns>
        public static string GetDescription(Enum value)
        {
            // Reads only the first DescriptionAttribute on the enum field; inherited attributes
            // are not searched. A value with no matching named field, such as a combined flags
            // value, makes GetField return null.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0) return attributes[0].Description; else return value.ToString();
        }
    }
}
