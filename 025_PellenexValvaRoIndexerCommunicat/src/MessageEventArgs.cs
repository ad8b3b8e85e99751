namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;

  /// <summary>
  /// Provides a message for an event.
  /// </summary>
  public class MessageEventArgs : EventArgs {
    #region Fields

    /// <summary>
    /// Holds the message text.
    /// </summary>
    private readonly string message;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="MessageEventArgs"/> class.
    /// </summary>
    /// <param name="message">A message to notify recipients of.</param>
    public MessageEventArgs(string message) {
      // Empty and whitespace-only text are rejected too, though the exception reported is
      // ArgumentNullException in every case.
      if (string.IsNullOrWhiteSpace(message)) {
        throw new ArgumentNullException("message");
      }

      // Any text that reaches here has at least one non-whitespace character.
      this.message = message;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the message text.
    /// </summary>
    public string Message {
      get {
        return this.message;
      }
    }

    #endregion Properties
  }
}
