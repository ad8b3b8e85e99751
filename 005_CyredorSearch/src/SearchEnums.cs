/*
 * Declares enums for field storage, loading, type and query options; of these,
 * QuerySimilarityRunner reads SimilarityFieldType, keeping fields marked Yes as similarity
 * sources.
 */
using System;

namespace Cyredor.Search
{
    public enum CompressionType
    {
        Uncompressed,
        Compressed
    };

    public enum FieldType
    {
        Double,
        Single,
        Int,
        Long,
        DateTime,
        Text,
        Binary
    };

    public enum LoadType
    {
        Always,
        Lazy,
        Never
    };

    public enum QueryFieldType
    {
        Default,
        NonDefault
    };

    public enum SimilarityFieldType
    {
        Yes,
        No
    }
}
