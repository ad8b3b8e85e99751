using Pellenex.Diagnostics;
using ValvaRo.Search;
using System;
using System.IO;

namespace Cyredor.Search.Mm
{
	/// <summary>
	/// Protocol builder for mail items held in ViewPoint.
	/// </summary>
	public class ViewPointProtocolBuilder : MapiProtocolBuilder
	{
		/// <summary>
		/// Construct with the index to be built
		/// </summary>
		/// <param name="indexData">the index to be built</param>
		public ViewPointProtocolBuilder(Index indexData) : base(indexData)
		{}

		#region ProtocolBuilder Overrides.

		/// <summary>
		/// Accepts only files whose extension is exactly .msg or .eml, in any letter case.
		/// </summary>
		public virtual bool Acceptable(ScannedLocation item)
		{
			string announcementText = "Checking acceptability";
			// The report is raised before the check, so every path examined is announced.
			OnAnnounce(new Report(ReportLevelType.FullReport, this, announcementText, item.Path));
			string path = item.Path;
			// GetExtension returns the text from the last dot, so "x.msg" gives ".msg"; with no
			// extension it gives an empty string, which fails both comparisons.
			string extension = Path.GetExtension(path);
			// An ordinal comparison ignoring case, so ".MSG" matches while any other extension
			// does not.
			return string.Compare(extension, ".msg", StringComparison.OrdinalIgnoreCase) == 0 ||
				string.Compare(extension, ".eml", StringComparison.OrdinalIgnoreCase) == 0;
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
	} // public class ViewPointProtocolBuilder : MapiProtocolBuilder
}
