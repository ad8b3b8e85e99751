using System.Collections.Generic;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Documents;

namespace Cyredor.Search
{
	//
	// Provides a collection of settings for fields in the Lucene index
	public class FieldConfigurationDictionary
	{
		//
		// Create a new instance of the FieldConfigurationDictionary class
		public static FieldConfigurationDictionary Create()
		{
			var fieldConfigurationDictionary = new FieldConfigurationDictionary();

			FieldConfiguration fieldConfiguration;

			// Dates are indexed as a single keyword term, so the stored text must already sort in
			// date order to allow range queries.
			Analyzer analyzer = KeywordAnalyzer;
			fieldConfiguration = new FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				FieldType.DateTime,
				CompressionType.Uncompressed,
				LoadType.Lazy,
				QueryFieldType.NonDefault,
				SimilarityFieldType.No,
				analyzer);

			// Keys are field names in the index; a lookup with any other name returns null.
			fieldConfigurationDictionary.m_fieldConfigurations["LastWriteTime"] = fieldConfiguration;

			analyzer = DefaultAnalyzer;
			// Body is the only default query field and the only one with term vectors, which
			// similarity sorting needs.
			fieldConfiguration = new FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.YES,
				FieldType.Text,
				CompressionType.Compressed,
				LoadType.Lazy,
				QueryFieldType.Default,
				SimilarityFieldType.Yes,
				analyzer);

			fieldConfigurationDictionary.m_fieldConfigurations["Body"] = fieldConfiguration;

			analyzer = KeywordAnalyzer;

			fieldConfiguration = new FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				FieldType.Text,
				CompressionType.Uncompressed,
				LoadType.Always,
				QueryFieldType.NonDefault,
				SimilarityFieldType.No,
				analyzer);

			fieldConfigurationDictionary.m_fieldConfigurations["Protocol"] = fieldConfiguration;

			// Location goes through the folder tokenizer so each path segment becomes searchable.
			analyzer = LocationAnalyzer;
			fieldConfiguration = new FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				FieldType.Text,
				CompressionType.Uncompressed,
				LoadType.Always,
				QueryFieldType.NonDefault,
				SimilarityFieldType.No,
				analyzer);

			fieldConfigurationDictionary.m_fieldConfigurations["Location"] = fieldConfiguration;

			analyzer = KeywordAnalyzer;
			// Size is kept as one keyword term; values are expected to be padded, for example with
			// Writer.ToPaddedString, so that text order matches numeric order.
			fieldConfiguration = new FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				FieldType.Long,
				CompressionType.Uncompressed,
				LoadType.Lazy,
				QueryFieldType.NonDefault,
				SimilarityFieldType.No,
				analyzer);

			fieldConfigurationDictionary.m_fieldConfigurations["Size"] = fieldConfiguration;

			return fieldConfigurationDictionary;
		}

		//
		// Gets the field configuration having the specified key
		public FieldConfiguration this[string key]
		{
			get
			{
				// Missing keys return null rather than throwing, so callers must check the result.
				FieldConfiguration value = null;

				m_fieldConfigurations.TryGetValue(key, out value);

				return value;
			}
			set
			{
				m_fieldConfigurations[key] = value;
			}
		}

		//
		// All of the keys in the dictionary
		public IEnumerable<string> Keys
		{
			get
			{
				return m_fieldConfigurations.Keys;
			}
		}

		//
		// Builds an analyzer for all the fields in the dictionary
		public virtual Analyzer BuildAnalyzer()
		{
			var analyzers = new Dictionary<string, Analyzer>();

			foreach (string key in m_fieldConfigurations.Keys)
			{
				Analyzer analyzer = this[key].Analyzer;

				analyzers[key] = analyzer;
			}

			// Fields without an entry here fall back to the text analyzer.
			var result = new PerFieldAnalyzerWrapper(DefaultAnalyzer, analyzers);

			return result;
		}

		//
		// Protecteds the c'tor
		protected FieldConfigurationDictionary()
		{
		}

		//
		// Gets the default analyzer
		protected static Analyzer DefaultAnalyzer
		{
			get
			{
				return m_textAnalyzer;
			}
		}

		//
		// Gets the folder analyzer
		protected static Analyzer LocationAnalyzer
		{
			get
			{
				return m_folderAnalyzer;
			}
		}

		//
		// Gets the keyword analyzer
		protected static Analyzer KeywordAnalyzer
		{
			get
			{
				return m_keywordAnalyzer;
			}
		}

		//
		// A collection of field configuration settings
		private Dictionary<string, FieldConfiguration> m_fieldConfigurations = new Dictionary<string, FieldConfiguration>();

		//
		// Analyzer for indexing plain text
		private static Analyzer m_textAnalyzer;

		//
		// Analyzer for indexing hierarchical file paths
		private static Analyzer m_folderAnalyzer;

		//
		// Analyzer for indexing KeywordFields
		private static Analyzer m_keywordAnalyzer;

		//
		// This is static class c'tor
		static FieldConfigurationDictionary()
		{
			// Most frequently occurring words in English
			var set = new HashSet<string>();
			// Stop words are compared after lowercasing, so every entry must be in lower case.
			set.Add("the");
			set.Add("in");
			set.Add("is");
			set.Add("a");
			set.Add("of");
			set.Add("and");
			set.Add("i");

			// These analyzers are static and shared by every dictionary instance.
			m_textAnalyzer = new TextAnalyzer(set);
			m_folderAnalyzer = new FolderAnalyzer();
			m_keywordAnalyzer = new KeywordAnalyzer();
		}
	}
}
