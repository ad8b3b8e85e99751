/*
 * Builds the option lists shown in the console's drop-downs as three dictionaries keyed by
 * criteria enum values. Each value maps to the display text from the member's Description
 * attribute or, lacking one, the member name. They are filled once in the constructor. The getters
 * hand out those same dictionary instances, so changes made through a getter are seen by every
 * later caller.
 */
namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	using Pellenex.ValvaRo.ConsoleUI.Utilities;

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Reflection;

	public class DropDownLists : NotifyChange
	{
		# region Private properties
		/// <summary>
		/// Keys are unique, so adding the same criterion twice during initialisation would throw.
		/// </summary>
		private Dictionary<UpToListCriteria, string> uptoCriteriaDropDownItems;
		private Dictionary<ShowListCriteria, string> showCriteriaDropDownItems;
		private Dictionary<ShowFilingAssistantListCriteria, string> showFilingAssistantCriteriaDropDownItems;
		# endregion

		# region constructor
		public DropDownLists ()
		{
			// Runs before any getter can be called, so the three properties are never null after
			// construction.
			InitialiseDropDowns ();
		}
		# endregion

		# region Getter methods
		public Dictionary<UpToListCriteria, string> UpToCriteriaDropDownItems
		{
			get
			{
				return uptoCriteriaDropDownItems;
			}
		}

		public Dictionary<ShowListCriteria, string> ShowCriteriaDropDownItems
		{
			get
			{
				return showCriteriaDropDownItems;
			}
		}

		public Dictionary<ShowFilingAssistantListCriteria, string> ShowFilingAssistantCriteriaDropDownItems
		{
			get
			{
				return showFilingAssistantCriteriaDropDownItems;
			}
		}
		# endregion

		# region Methods
		/// <summary>
		/// Description will return the string description value of an enum. by using the [Description(...)] before the Enum element.
		/// Example: [Description("MyDescription")] SomeValue.
		/// </summary>
		public string GetDescription ( Enum value )
		{
			// The field is found by the name ToString gives, so value must be a single named
			// member of its enum for fi to be found.
			FieldInfo fi = value.GetType ().GetField ( value.ToString () );
			DescriptionAttribute[] attributes = (DescriptionAttribute[])( fi.GetCustomAttributes ( typeof ( DescriptionAttribute ), false ) );

			// Example: a member declared with [Description("Last few hours")] returns "Last few
			// hours".
			if ( attributes.Length > 0 )
			{
				return attributes[0].Description;
			}
			else
			{
				// Falls back to the enum name, such as "OneDay", so every criterion still gets
				// display text.
				return value.ToString ();
			}
		}

		/// <summary>
		/// Description: This function assigns values to the drop down lists.
		/// </summary>
		private void InitialiseDropDowns ()
		{
			// Option List for radio button - Up To
			uptoCriteriaDropDownItems = new Dictionary<UpToListCriteria, string>();

			// Last Update
			uptoCriteriaDropDownItems.Add( UpToListCriteria.Instant, GetDescription( UpToListCriteria.Instant ) );

			// Last Update Plus 120 Seconds
			uptoCriteriaDropDownItems.Add( UpToListCriteria.VeryRecent, GetDescription( UpToListCriteria.VeryRecent ) );

			// Last Few Hours
			uptoCriteriaDropDownItems.Add( UpToListCriteria.LastFewHours, GetDescription( UpToListCriteria.LastFewHours ) );

			// One Day
			uptoCriteriaDropDownItems.Add( UpToListCriteria.OneDay, GetDescription( UpToListCriteria.OneDay ) );

			// One Week
			uptoCriteriaDropDownItems.Add( UpToListCriteria.LastWeek, GetDescription( UpToListCriteria.LastWeek ) );

			// Option List for radio button - Show
			showCriteriaDropDownItems = new Dictionary<ShowListCriteria, string>();

			// The Show list holds six criteria, from All to Cancelled, added in this order.
			showCriteriaDropDownItems.Add( ShowListCriteria.All, GetDescription( ShowListCriteria.All ) );

			showCriteriaDropDownItems.Add( ShowListCriteria.Filed, GetDescription( ShowListCriteria.Filed ) );

			showCriteriaDropDownItems.Add( ShowListCriteria.AssistedFiling, GetDescription( ShowListCriteria.AssistedFiling ) );

			showCriteriaDropDownItems.Add( ShowListCriteria.MobileFiling, GetDescription( ShowListCriteria.MobileFiling ) );

			showCriteriaDropDownItems.Add( ShowListCriteria.ErrorsAndPending, GetDescription( ShowListCriteria.ErrorsAndPending ) );

			showCriteriaDropDownItems.Add( ShowListCriteria.Cancelled, GetDescription( ShowListCriteria.Cancelled ) );

			// Option List for radio button - Show For Filing Assistant
			showFilingAssistantCriteriaDropDownItems = new Dictionary<ShowFilingAssistantListCriteria, string>();

			// The filing assistant list offers three choices: All, Inbox and SentItems.
			showFilingAssistantCriteriaDropDownItems.Add( ShowFilingAssistantListCriteria.All, GetDescription( ShowFilingAssistantListCriteria.All ) );

			showFilingAssistantCriteriaDropDownItems.Add( ShowFilingAssistantListCriteria.Inbox, GetDescription( ShowFilingAssistantListCriteria.Inbox ) );

			showFilingAssistantCriteriaDropDownItems.Add( ShowFilingAssistantListCriteria.SentItems, GetDescription( ShowFilingAssistantListCriteria.SentItems ) );
		}
		# endregion
	}
}
