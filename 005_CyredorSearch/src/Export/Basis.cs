using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Lucene.Net.Documents;

namespace Cyredor.Search.Export
{
	public class Basis
	{
		private Index m_indexData;
		private CompatibilityType m_compatiblity;
		private string m_compatibleDateFormat;

		/// <summary>
		/// Gets the column names for this <see cref="Basis" />.
		/// <para />
		/// It is expecting that this callback is present due to having
		/// complex type models that are not known from the field names.
		/// </summary>
		/// <returns>
		/// A collection of the column names used for this MWP file export.
		/// </returns>
		public IEnumerable<string> GenerateColumnNames()
		{
			IEnumerable<string> value = GenerateColumnNames(m_indexData);

			// This keeps the instance alive until the generated column list has been returned.
			GC.KeepAlive(this);

			return value;
		}

		/// <summary>
		/// Gets the column names for the indexed data.<para />
		/// (only actually used when exporting to archived mail locations).
		/// </summary>
		/// <param name="indexData">Indexed data to use.</param>
		/// <returns>
		/// The column names matching the count specified in the indexed data.
		/// </returns>
		public static IEnumerable<string> GenerateColumnNames(Index indexData)
		{
			if (indexData == null)
				throw new ArgumentNullException("indexData");

			return GenerateColumnNames(indexData.FieldConfigurations);
		}

		/// <summary>
		/// Gets the column names for the indexed data.<para />
		/// (only actually used when exporting to archived mail locations).
		/// </summary>
		/// <param name="fieldConfigurations">
		/// Field configurations to use.
		/// </param>
		/// <returns>
		/// The column names matching the count specified in the indexed data.
		/// </returns>
		public static IEnumerable<string> GenerateColumnNames(FieldConfigurationDictionary fieldConfigurations)
		{
			if (fieldConfigurations == null)
				throw new ArgumentNullException("fieldConfigurations");

			List<string> columnNames = new List<string>();

			foreach (string fieldName in fieldConfigurations.Keys)
			{
				// Only stored fields become columns, since indexed-only fields have no value to
				// export. The column order follows the dictionary's key enumeration.
				if (fieldConfigurations[fieldName].Store == Field.Store.YES)
					columnNames.Add(fieldName);
			}

			return columnNames;
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="indexData">
		/// <see cref="IndexData" />.
		/// </param>
		/// <param name="compatibility">
		/// <see cref="Compatibility" />.
		/// </param>
		protected Basis(Index indexData, CompatibilityType compatibility)
		{
			m_indexData = indexData;
			m_compatiblity = compatibility;

			// The field is assigned before the null check, but the object is never usable because
			// the constructor throws.
			if (indexData == null)
				throw new ArgumentNullException("indexData");
		}

		/// <summary>
		/// Gets the index information used for generating the export.
		/// <para />
		/// No setter as this is a final value determined by the instantiation
		/// of this type.
		/// </summary>
		/// <value>The index data.</value>
		protected Index IndexData
		{
			get { return m_indexData; }
		}

		/// <summary>
		/// Gets the compatibility of this <see cref="Basis" />.
		/// </summary>
		/// <value>The compatibility.</value>
		protected CompatibilityType Compatibility
		{
			get { return m_compatiblity; }
		}

		/// <summary>
		/// Gets the field configurations used for this <see cref="Basis" />.
		/// </summary>
		/// <value>The field configurations.</value>
		protected FieldConfigurationDictionary FieldConfigurations
		{
			get
			{
				FieldConfigurationDictionary value = m_indexData.FieldConfigurations;

				GC.KeepAlive(this);

				return value;
			}
		}

		/// <summary>
		/// Gets value that represents a compatible date format when exporting
		/// fields during the export.
		/// </summary>
		/// <value>The string representation of a compatible date.</value>
		protected string CompatibleDateFormat
		{
			get
			{
				// The format is cached on first read. Compatibility never changes after
				// construction, so the cached value stays valid.
				if (m_compatibleDateFormat == null)
				{
					// Lotus gets a space-separated local-style timestamp. Every other setting gets
					// an ISO 8601 form with a literal T and Z, for example "2020-01-02T03:04:05Z".
					// The Z is only text, so the caller must supply a UTC value.
					if (m_compatiblity == CompatibilityType.Lotus)
						m_compatibleDateFormat = "yyyy-MM-dd HH:mm:ss";
					else
						m_compatibleDateFormat = "yyyy-MM-dd\\THH:mm:ss\\Z";
				}

				return m_compatibleDateFormat;
			}
		}
	}
}
