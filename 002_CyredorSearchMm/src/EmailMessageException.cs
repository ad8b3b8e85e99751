/*
 * Declares a sealed, serializable exception that adds no state to Exception; each constructor
 * forwards its arguments to the base.
 */
namespace Cyredor.Search.Mm
{
  using System;
  using Cyredor.Mapi;

  [Serializable]
  public sealed class EmailMessageException : Exception
  {
    #region Constructors
    /// <summary>
    /// Private deserialisation constructor that lets the runtime rebuild a serialized instance.
    /// </summary>
    EmailMessageException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
      : base (info, context)
    {
    }

    public EmailMessageException(
      string message,
      Exception innerException)
      : base (message, innerException)
    {
    }

    public EmailMessageException (
      string message)
      : base (message)
    {
    }

    public EmailMessageException()
    {
    }
    #endregion Constructors
  } // class EmailMessageException
}
