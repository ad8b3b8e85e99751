using Lucene.Net.Analysis;
using Lucene.Net.Documents;

namespace Cyredor.Search
{
	//
	// Provides configuration settings for an index field
	public sealed class FieldConfiguration
	{
		//
		// Initializes a new instance of the FieldConfiguration class
		//
		// Parameters
		//   store:
		//     Whether value should be index in raw form
		//
		//   index:
		//     How the name and value should be indexed
		//
		//   termVector:
		//     How terms should be indexed
		//
		//   marshalAs:
		//     Value type of indexed value
		//
		//   compression:
		//     How the value is compressed in the index, if at all
		//
		//   load:
		//     When the value should be loaded out of the index
		//
		//   queryField:
		//     How the value should be analyzed for inclusion in a search query
		//
		//   similarityField:
		//     How the value should be analyzed for sorting search results according to similarity to another item
		//
		//   analyzer:
		//     Algorithm for indexing field
		public FieldConfiguration(
			Field.Store store,
			Field.Index index,
			Field.TermVector termVector,
			FieldType marshalAs,
			CompressionType compression,
			LoadType load,
			QueryFieldType queryField,
			SimilarityFieldType similarityField,
			Analyzer analyzer)
		{
			m_Store = store;
			m_Index = index;
			m_TermVector = termVector;
			m_marshalAs = marshalAs;
			m_compression = compression;
			m_load = load;
			m_queryField = queryField;
			m_similarityField = similarityField;
			m_analyzer = analyzer;
		}

		//
		// Whether value should be index in raw form
		public Field.Store Store
		{
			get
			{
				return m_Store;
			}
		}

		//
		// How the name and value should be indexed
		public Field.Index Index
		{
			get
			{
				return m_Index;
			}
		}

		//
		// How terms should be indexed
		public Field.TermVector TermVector
		{
			get
			{
				return m_TermVector;
			}
		}

		//
		// How the value is compressed in the index, if at all
		public CompressionType Compression
		{
			get
			{
				return m_compression;
			}
		}

		//
		// Value type of indexed value
		public FieldType MarshalAs
		{
			get
			{
				return m_marshalAs;
			}
		}

		//
		// When the value should be loaded out of the index
		public LoadType Load
		{
			get
			{
				return m_load;
			}
		}

		//
		// How the value should be analyzed for inclusion in a search query
		public QueryFieldType QueryField
		{
			get
			{
				return m_queryField;
			}
		}

		//
		// How the value should be analyzed for sorting search results according to similarity to
		// another item
		public SimilarityFieldType SimilarityField
		{
			get
			{
				return m_similarityField;
			}
		}

		//
		// Algorithm for indexing field
		public Analyzer Analyzer
		{
			get
			{
				return m_analyzer;
			}
		}

		//
		// Whether value should be index in raw form
		private Field.Store m_Store;

		//
		// How the name and value should be indexed
		private Field.Index m_Index;

		//
		// How terms should be indexed
		private Field.TermVector m_TermVector;

		//
		// Value type of indexed value
		private FieldType m_marshalAs;

		//
		// How the value is compressed in the index, if at all
		private CompressionType m_compression;

		//
		// When the value should be loaded out of the index
		private LoadType m_load;

		//
		// How the value should be analyzed for inclusion in a search query
		private QueryFieldType m_queryField;

		//
		// How the value should be analyzed for sorting search results according to similarity to another item
		private SimilarityFieldType m_similarityField;

		//
		// Algorithm for indexing field
		private Analyzer m_analyzer;
	}
}
