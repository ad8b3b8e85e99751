using System;
using System.Runtime.Serialization;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// Exception created when duplicate is found for the locations in the collections
  /// </summary>
  [Serializable]
  public class DuplicateFoundException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DuplicateFoundException" /> class.
    /// </summary>
    public DuplicateFoundException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DuplicateFoundException" /> class.
    /// </summary>
    /// <param name="message">String message</param>
    public DuplicateFoundException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DuplicateFoundException" /> class.
    /// </summary>
    /// <param name="message">String message</param>
    /// <param name="inner">inner exception</param>
    public DuplicateFoundException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DuplicateFoundException" /> class.
    /// </summary>
    /// <param name="info">serailization info</param>
    /// <param name="context">serialization context</param>
    protected DuplicateFoundException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
