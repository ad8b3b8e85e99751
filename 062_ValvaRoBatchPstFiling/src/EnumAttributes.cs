/*
 * Turns an enum value into display text taken from its DescriptionAttribute, or into the value's
 * name when there is none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace ValvaRo.BatchPstFiling
{
    public static class EnumAttributes
    {
        public static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = (DescriptionAttribute)field?.GetCustomAttribute(typeof(DescriptionAttribute), false);
            // A value with no single matching field, such as an undefined number or a flag
            // combination, falls back to ToString().
            return attribute?.Description ?? value.ToString();
        }
    }
}
