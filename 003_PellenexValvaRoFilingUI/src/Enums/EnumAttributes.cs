namespace Pellenex.ValvaRo.FilingUI.Enums
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    public static class EnumAttributes
    {
        /// <summary>
        /// The enum member's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = (DescriptionAttribute)field?.GetCustomAttribute(typeof(DescriptionAttribute), false);
            return attribute?.Description ?? value.ToString();
        }
    }
}
