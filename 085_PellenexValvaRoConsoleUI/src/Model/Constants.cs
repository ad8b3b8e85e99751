using System.ComponentModel;

namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	/// <summary>
	/// Enum - ShowListCriteria.
	/// </summary>
	public enum ShowListCriteria
	{
        /// <summary>
        /// The show all
        /// </summary>
        [Description("All")]
		All,

        /// <summary>
        /// The show filed
        /// </summary>
        [Description("Filed")]
		Filed,

        /// <summary>
        /// The assisted filing
        /// </summary>
        [Description("Filed (assisted)")]
		AssistedFiling,
		/// <summary>
		/// The mobile filing
		/// </summary>
        [Description("Filed (mobile)")]
		MobileFiling,

        /// <summary>
        /// The show unfiled
        /// </summary>
        [Description("Error & Pending")]
		ErrorsAndPending,

        /// <summary>
        /// The show cancelled
        /// </summary>
        [Description("Cancelled")]
		Cancelled
	}

	/// <summary>
	/// Enum - ShowFilingAssistantListCriteria.
	/// </summary>
	public enum ShowFilingAssistantListCriteria
	{
        /// <summary>
        /// The show all
        /// </summary>
        [Description("All")]
		All,

        /// <summary>
        /// The Inbox
        /// </summary>
        [Description("Inbox")]
		Inbox,

        /// <summary>
        /// The Sent Items
        /// </summary>
        [Description("Sent Items")]
		SentItems
	}

	/// <summary>
	/// Enum - UpToListCriteria.
	/// </summary>
	public enum UpToListCriteria
	{
		/// <summary>
		/// The very recent.
		/// </summary>
        [Description("30 Minutes")]
		VeryRecent,

		/// <summary>
		/// The last few hours.
		/// </summary>
        [Description("4 Hours")]
		LastFewHours = 2,

		/// <summary>
		/// The one day.
		/// </summary>
        [Description("24 Hours")]
		OneDay,

		/// <summary>
		/// The last week.
		/// </summary>
        [Description("7 Days")]
		LastWeek,
		/// <summary>
		/// The instant.
		/// </summary>
        [Description("5 Minutes")]
		Instant,
	}

	/// <summary>
	/// The selected enum.
	/// </summary>
	public enum FilingLocationType
	{
       
		/// <summary>
		/// The all.
		/// </summary>
		All,

		/// <summary>
		/// The sender chosen.
		/// </summary>
		SenderChosen,

		/// <summary>
		/// The suggested.
		/// </summary>
		Suggested,

		/// <summary>
		/// The suggested based on email Content.
		/// </summary>
		SuggestedBasedonContent
	}

	/// <summary>
	/// The refile mode.
	/// </summary>
	public
		enum RefileMode
	{
		/// <summary>
		/// The move.
		/// </summary>
		Move,

		/// <summary>
		/// The copy.
		/// </summary>
		Copy
	}

	/// <summary>
    /// The Header text for each tab
    /// </summary>
	public enum TabHeaders
    {
		/// <summary>
        /// The Filing Activity
        /// </summary>
		[Description("Filing Activity")]
        FilingActivity,
		/// <summary>
		/// The Filing Assistant
		/// </summary>
		[Description("Filing Assistant")]
        FilingAssistant ,
		/// <summary>
		/// The Filing Alerts
		/// </summary>
		[Description("Filing Alerts")]
        FilingAlerts,
		/// <summary>
		/// The Locations
		/// </summary>
		[Description("Locations")]
        Locations,
		/// <summary>
		/// The Search tab
		/// </summary>
		[Description("Search")]
        Search ,
		/// <summary>
		/// The SessionLog
		/// </summary>
		[Description("Session Log")]
        SessionLog,
		/// <summary>
		/// The Diagnostics
		/// </summary>
		[Description("Diagnostics")]
        Diagnostics ,
		/// <summary>
		/// The None
		/// </summary>
		[Description("None")]
		None
    }

}
