/*
 * Holds one recipient's display name, address type, address and SMTP address as a read-only value:
 * the constructor sets all four fields and only getters expose them.
 */
namespace Cyredor.Search.Mm
{
  using Cyredor.Mapi;

  public class EmailRecipient
  {
    #region Attributes
    public string DisplayName
    {
      get
      {
        return m_displayName;
      } // get
    } // DisplayName

    public string AddressType
    {
      get
      {
        return m_addressType;
      } // get
    } // AddressType

    public string EmailAddress
    {
      get
      {
        return m_emailAddress;
      } // get
    } // EmailAddress

    public string SmtpAddress
    {
      get
      {
        return m_smtpAddress;
      } // get
    } // SmtpAddress
    #endregion Attributes

    #region Constructors
    /// <summary>
    /// Stores each argument as given with no checks, so null or empty values pass through to the
    /// getters unchanged.
    /// </summary>
    public EmailRecipient(
      string displayName,
      string addressType,
      string emailAddress,
      string smtpAddress)
    {
      m_displayName = displayName;
      m_addressType = addressType;
      m_emailAddress = emailAddress;
      m_smtpAddress = smtpAddress;
    } // EmailRecipient
    #endregion Constructors

    /// <summary>
    /// Assigned only in the constructor; nothing here changes them later.
    /// </summary>
    private string m_displayName;
    private string m_addressType;
    private string m_emailAddress;
    private string m_smtpAddress;
  } // class EmailRecipient
} // namespace boundary
