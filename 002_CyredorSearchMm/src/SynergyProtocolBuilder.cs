using Pellenex.Diagnostics;
using ValvaRo.Search;
using System;

namespace Cyredor.Search.Mm
{
	/// <summary>
	/// Protocol builder for mail items held in Synergy.
	/// </summary>
	public class SynergyProtocolBuilder : MapiProtocolBuilder
	{
		/// <summary>
		/// Construct with the index to be built
		/// </summary>
		/// <param name="indexData">the index to be built</param>
		public SynergyProtocolBuilder(Index indexData) : base(indexData)
		{}

		#region ProtocolBuilder Overrides.

		/// <summary>
		/// Accepts only paths ending in .msg or .eml, in any letter case; "a.EML" passes,
		/// "a.eml.old" fails.
		/// </summary>
		public virtual bool Acceptable(ScannedLocation item)
		{
			string announcementText = "Checking acceptability";
			// The report is raised before the check, so every path examined is announced, accepted
			// or not.
			OnAnnounce(new Report(ReportLevelType.FullReport, this, announcementText, item.Path));
			string path = item.Path;
			// The path is matched on its suffix, so a null path throws here, after the
			// announcement.
			return path.EndsWith(".msg", StringComparison.OrdinalIgnoreCase) ||
					path.EndsWith(".eml", StringComparison.OrdinalIgnoreCase);
		} // public virtual bool Acceptable(ScannedLocation item)


		#endregion


		#region Relayed events

		/// <summary>
		/// This is the handler for the Protocol builder announcements
		/// </summary>
		/// <param name="sender">the protocol builder that announced</param>
		/// <param name="e">event args with the announcement details</param>
		protected void RelayAnnounce(object sender, ReportEventArgs e)
		{
			// Just publish
			raise_Announce(sender, e);
		} // protected void RelayAnnounce(object sender, ReportEventArgs e)

		#endregion
	}
}
