using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Cyredor.Search;

using ValvaRo.Search;

namespace Cyredor.Search.Mm
{
/// <summary>
///   Provides the ability to construct a <c>Query</c> instance from a custom <c>DataTable</c> instance.
/// </summary>
public sealed class QueryBuilder : Cyredor.Search.QueryBuilder
{
  /// <summary>
  ///   Stores the criteria used to generate the query temp output.
  /// </summary>
  private Dictionary<string,string> m_criteria;

  private string m_rawQuery = null;
  /// <summary>
  /// "maximum" and "minimum" mean no bound; only other values add a sent-date clause.
  /// </summary>
  private string m_dateBefore = "maximum";
  private string m_dateAfter = "minimum";
  private long m_sizeLowerBound = 0;
  /// <summary>
  /// A lower size bound of 0 and an upper bound of long.MaxValue also mean no bound.
  /// </summary>
  private long m_sizeUpperBound = long.MaxValue;

  /// <summary>
  ///   Initialises a new <c>QueryBuilder</c> instance.
  /// </summary>
  /// <param name="locations"> A reference to the collection of locations to which queries apply. </param>
  /// <exception cref="ArgumentNullException"> <paramref name="locations"/> is <b>nullptr</b>. </exception>
  public QueryBuilder(IEnumerable<ValvaRo.Search.Location> locations, String fileName, string rawQuery, String dateBefore, String dateAfter, long sizeLowerBound, long sizeUpperBound)
    : base(locations, fileName)
  {
    m_rawQuery = rawQuery;
    m_dateBefore = dateBefore;
    m_dateAfter = dateAfter;
    m_sizeLowerBound = sizeLowerBound;
    m_sizeUpperBound = sizeUpperBound;
  }

  public QueryBuilder(IEnumerable<ValvaRo.Search.Location> locations, String fileName, string rawQuery)
    : base(locations, fileName)
  {
    m_rawQuery = rawQuery;
    m_dateBefore = "maximum";
    m_dateAfter = "minimum";
    m_sizeUpperBound = long.MaxValue;
  }

  public QueryBuilder(string rawQuery)
  {
    m_rawQuery = rawQuery;
    m_dateBefore = "maximum";
    m_dateAfter = "minimum";
    m_sizeUpperBound = long.MaxValue;
  }

  public QueryBuilder(IEnumerable<ValvaRo.Search.Location> locations, String fileName, Dictionary<string, string> criteria, String dateBefore, String dateAfter, long sizeLowerBound, long sizeUpperBound)
      : base(locations, fileName)
  {
    m_criteria = criteria;
    m_dateBefore = dateBefore;
    m_dateAfter = dateAfter;
    m_sizeLowerBound = sizeLowerBound;
    m_sizeUpperBound = sizeUpperBound;
  }

  public QueryBuilder(IEnumerable<ValvaRo.Search.Location> locations, String fileName, Dictionary<string, string> criteria)
    : base(locations, fileName)
  {
    m_criteria = criteria;
    m_dateBefore = "maximum";
    m_dateAfter = "minimum";
    m_sizeUpperBound = long.MaxValue;
  }

  /// <summary>
  ///   Initialises a new <c>QueryBuilder</c> instance.
  /// </summary>
  /// <param name="locations"> A reference to the collection of locations to which queries apply. </param>
  public QueryBuilder(IEnumerable<ValvaRo.Search.Location> locations, String fileName)
    : base(locations, fileName)
  {
  }

  /// <summary>
  ///   Initialises a new <c>QueryBuilder</c> instance.
  /// </summary>
  /// <param name="location"> A reference to the location instance to which queries apply. </param>
  public QueryBuilder(ValvaRo.Search.Location location,String fileName) : base (location, fileName)
  {
  }
  
  /// <summary>
  ///   Builds the query based on the specified criteria and instructions.
  /// </summary>
  protected sealed override string BuildQueryContents()
  {
    StringBuilder queryContents = new StringBuilder(base.BuildQueryContents());

    // If both criteria and a raw query are set, or neither, no content clause is added.
    bool bCriteriaBasedQuery = (null != m_criteria) && (null == m_rawQuery);
    bool bRawQuery = (null == m_criteria) && (null != m_rawQuery);

    if (bCriteriaBasedQuery)
    {
      AppendAndClause(queryContents, BuildCriteriaBasedQuery());
    }
    if (bRawQuery)
    {
      AppendAndClause(queryContents, BuildRawQuery());
    }

    bool bSizeLowerBound = (0 != m_sizeLowerBound);
    bool bSizeUpperBound = (long.MaxValue != m_sizeUpperBound);

    if (bSizeLowerBound || bSizeUpperBound)
    {
      // Sizes are padded so that text ranges in the index sort in numeric order. An open end
      // keeps its default, the widest bound: Size is a number field, where a "*" end would not
      // parse as a number and would fall back to a text range.
      string sizeLowerBound = Writer.ToPaddedString(m_sizeLowerBound);
      string sizeUpperBound = Writer.ToPaddedString(m_sizeUpperBound);

      AppendAndClause(queryContents, BuildRangeClause("Size", sizeLowerBound, sizeUpperBound));
    }

    bool bSentDateBefore = (m_dateBefore != "maximum");
    bool bSentDateAfter = (m_dateAfter != "minimum");

    if (bSentDateBefore || bSentDateAfter)
    {
      // When only one date bound is given, the other passes through as "minimum" or "maximum"
      // unchanged into the range.
      AppendAndClause(queryContents, BuildRangeClause("SentDate", m_dateAfter, m_dateBefore));
    }

    string returnValue = queryContents.ToString();
    GC.KeepAlive(this);
    return returnValue;
  }

  /// <summary>
  ///   Builds a query string based on the criteria defined in the <c>Criteria</c> instance.
  /// </summary>
  /// <returns> A query string based on the criteria? </returns>
  private string BuildCriteriaBasedQuery()
  {
    StringBuilder clause = new StringBuilder();

    foreach (KeyValuePair<string, string> kvp in m_criteria)
    {
      // A null criterion value throws on Trim.
      clause.Append(BuildMatches(kvp.Key, kvp.Value.Trim()));
    }

    string returnValue = clause.ToString();
    GC.KeepAlive(this);
    return returnValue;
  }


  private string BuildRawQuery()
  {
    string returnValue;

    // An empty raw query adds nothing; otherwise it is wrapped in brackets so its own OR terms
    // cannot join the surrounding AND clauses.
    if (m_rawQuery.Length > 0)
    {
      string rightBracket = ")";
      returnValue = "(" + m_rawQuery + rightBracket;
    }
    else
    {
      returnValue = string.Empty;
    }

    GC.KeepAlive(this);
    return returnValue;
  }
}
}
