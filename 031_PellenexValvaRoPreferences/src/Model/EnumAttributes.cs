/*
 * Turns an enum value into display text, using its DescriptionAttribute text when the member has
 * one and the member name otherwise.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Pellenex.ValvaRo.Preferences.Model
{
    public class EnumAttributes
    {
        /// <summary>
        /// Gets the description
        /// </summary>
        /// <param name="value">Selected enum value</param>
        /// <returns>Enum Description</returns>
        public static string GetDescription(Enum value)
        {
            FieldInfo f = value.GetType().GetField(value.ToString());
            // Only attributes declared directly on the field are read, and only the first is used;
            // a member without one returns its name.
            DescriptionAttribute[] attrs = (DescriptionAttribute[])f.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attrs.Length > 0)
            {
                return attrs[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }
    }
}
