namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	using System;
	using System.ComponentModel;
	using System.Reflection;

	/// <summary>
	/// Description: This class stores all the code that handles variouos methods related to Enums.
	/// </summary>
	public class Enums
	{
		/// <summary>
		/// Description will return the string description value of an enum. by using the [Description(...)] before the Enum element.
		/// Example: [Description(Description of enum.)]
		/// </summary>
		public static String GetDescription(Enum value)
		{
			// The value must be a single defined member. Otherwise GetField returns null and the
			// next line throws.
			FieldInfo fi = value.GetType().GetField(value.ToString());
			DescriptionAttribute[] attributes = (DescriptionAttribute[])( fi.GetCustomAttributes(typeof(DescriptionAttribute), false) );

			// Uses the first Description attribute, falling back to the member name.
			if (attributes.Length > 0)
			{
				return attributes[0].Description;
			}
			else
			{
				return value.ToString();
			}
		}
	}
}
