using System;

using Lucene.Net.Analysis;

using Pellenex.Diagnostics;
using Common.Registry;

namespace ValvaRo.Search.Utilities
{
	/// <summary>
	/// Represents a search index
	/// </summary>
	public class Index : global::Cyredor.Search.Index
	{
		#region Construction
		protected Index(global::Cyredor.Search.IndexLocation location, Analyzer analyzer, global::Cyredor.Search.FieldConfigurationDictionary fieldConfigurations)
			: base(location, analyzer, fieldConfigurations)
		{
			// Outlook always gets a separator; the other sources are added only when their user
			// setting is on.
			this["Outlook"] = @"\";

			if(UserSettings.AllowSharePointIndexing)
				this["Sharepoint"] = @"*";

			if(UserSettings.AllowViewPointIndexing)
				this["Viewpoint"] = @"\";

			if (UserSettings.AllowSynergyIndexing)
				this["Synergy"] = @"\";

			if (UserSettings.AllowQuatatorIndexing)
				this["Quatator"] = @"\";

			if (UserSettings.AllowProjectWiseIndexing)
				this["Pw"] = @"\";

			if (UserSettings.AllowProcoreIndexing)
				this["Procore"] = @"\";

			if (UserSettings.AllowHuddleIndexing)
				this["Huddle"] = @"\";

			if(UserSettings.AllowJsonLocationsIndexing)
				this["Json"] = @"\";
		}

		/// <summary>
		///  Creates a valvaro search index
		/// </summary>
		/// <returns></returns>
		public static global::Cyredor.Search.Index Create()
		{
			return Create(FieldConfigurationDictionary.Create());
		}

		/// <summary>
		///  Creates a valvaro search index, and uses the specified <paramref name="fieldConfigurations"/>.
		/// </summary>
		/// <param name="fieldConfigurations"> The field configurations to use for this index.</param>
		/// <returns></returns>
		public static global::Cyredor.Search.Index Create(global::Cyredor.Search.FieldConfigurationDictionary fieldConfigurations)
		{
			// Uses the default location; CustomIndex exists to supply an explicit root directory.
			IndexLocation location = new IndexLocation();
			Index index = new Index(location, null, fieldConfigurations);
			// Announcements from the location are routed to the new index, mirroring
			// CustomIndex.Create.
			location.Announce += new EventHandler<ReportEventArgs>(index.OnAnnounce);
			return index;
		}
		#endregion
	}
}
