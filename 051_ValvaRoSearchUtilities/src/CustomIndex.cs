/*
 * Builds an index whose field table is this library's mail field configuration plus a
 * LastWriteTime date field, which uses Lucene's KeywordAnalyzer to keep the whole value as one
 * term. Create builds the index through the private constructor. It then subscribes the index's
 * OnAnnounce handler to the location's Announce event and returns the index as the library index
 * type.
 */
using System;

using Cyredor.Search;
using Pellenex.Diagnostics;

using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Documents;
using FieldType = Cyredor.Search.FieldType;

namespace ValvaRo.Search.Utilities
{
	/// <summary>
	/// Represents a search index
	/// </summary>
	public class CustomIndex : Index
	{
		#region Construction
		/// <summary>
		/// Private, so Create is the only way to obtain one.
		/// </summary>
		CustomIndex(global::Cyredor.Search.IndexLocation location, Analyzer analyzer, global::Cyredor.Search.FieldConfigurationDictionary fieldConfigurations) : base(location, analyzer, fieldConfigurations)
		{ }

		/// <summary>
		///  Creates a valvaro search index
		/// </summary>
		/// <returns></returns>
		public static global::Cyredor.Search.Index Create(global::Cyredor.Search.IndexLocation indexLocation)
		{
			global::Cyredor.Search.FieldConfigurationDictionary fieldConfigurations = FieldConfigurationDictionary.Create();

			// Modified fields
			fieldConfigurations["LastWriteTime"] = new FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				FieldType.DateTime,
				CompressionType.Uncompressed,
				LoadType.Always,
				QueryFieldType.Default,
				SimilarityFieldType.Yes,
				new KeywordAnalyzer());
			CustomIndex index = new CustomIndex(indexLocation, null, fieldConfigurations);
			indexLocation.Announce += new EventHandler<ReportEventArgs>(index.OnAnnounce);
			return index;
		}
		#endregion
	}
}
