using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Cyredor.Mapi {
  /// <summary>
  /// A MAPI session. In managed form MAPI is the host Outlook's, so the session is Outlook's own
  /// logged-on session and takes no logon flags.
  /// </summary>
  public sealed class CMapiSession {
    private readonly NameSpace m_session = new Application().GetNamespace("MAPI");

    /// <summary>
    /// The message stores of the profile.
    /// </summary>
    public Stores Stores {
      get { return m_session.Stores; }
    }

    /// <summary>
    /// The store that holds the profile's default folders.
    /// </summary>
    public Store DefaultStore {
      get { return m_session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Store; }
    }

    /// <summary>
    /// Opens the message with the entry ID, in whichever store holds it.
    /// </summary>
    public IMessage OpenEntry(string entryId) {
      return new OutlookMessage(m_session.GetItemFromID(entryId, Type.Missing));
    }

    /// <summary>
    /// The address the address book holds for a name or address; empty when it holds none.
    /// </summary>
    public string ResolveAddress(string name) {
      return m_session.CreateRecipient(name).AddressEntry.Address;
    }

    /// <summary>
    /// The address of the address book entry with the ID; empty when there is no such entry.
    /// </summary>
    public string ResolveAddressFromEntryId(string entryId) {
      try {
        return m_session.GetAddressEntryFromID(entryId).Address;
      }
      catch (COMException) {
        return string.Empty;
      }
    }
  }

  /// <summary>
  /// The address book of a MAPI session, as one shared object. Each address it has resolved is
  /// kept, so a sender or recipient met again costs no second look-up.
  /// </summary>
  public sealed class CCachedAddressBook {
    private readonly CMapiSession m_session;
    private readonly Dictionary<string, string> m_smtpAddresses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public CCachedAddressBook(CMapiSession session) {
      m_session = session;
    }

    /// <summary>
    /// The SMTP address of an address of any type (an Exchange one too), or of a display name
    /// written "=name"; empty when the address book gives none.
    /// </summary>
    public string GetSmtpAddress(string address) {
      return Cached(address, () => m_session.ResolveAddress(address.StartsWith("=", StringComparison.Ordinal) ? address.Substring(1) : address));
    }

    /// <summary>
    /// The SMTP address of the address book entry with the (hex) entry ID; empty when none.
    /// </summary>
    public string GetSmtpAddressFromEntryId(string entryId) {
      return Cached("#" + entryId, () => m_session.ResolveAddressFromEntryId(entryId));
    }

    private string Cached(string key, Func<string> resolve) {
      lock (m_smtpAddresses) {
        string smtpAddress;
        if (!m_smtpAddresses.TryGetValue(key, out smtpAddress)) {
          smtpAddress = resolve() ?? string.Empty;
          if (!smtpAddress.Contains("@")) {
            smtpAddress = string.Empty;
          }
          m_smtpAddresses.Add(key, smtpAddress);
        }
        return smtpAddress;
      }
    }
  }

  /// <summary>
  /// MAPI's IMAPIProp in managed form: the properties of a message, recipient or attachment by
  /// property tag (ID in the high word, type in the low word). A property the object does not
  /// have reads as null.
  /// </summary>
  public interface IMAPIProp {
    object GetProp(uint ulPropTag);

    /// <summary>
    /// MAPI's GetIDsFromNames for one name: the tag of the named property of the set, named by a
    /// number (an int) or a string, with the type given.
    /// </summary>
    uint GetIDFromName(Guid propSet, object name, ushort propType);
  }

  /// <summary>
  /// MAPI's IMessage in managed form: its properties and the rows of its recipient and attachment
  /// tables.
  /// </summary>
  public interface IMessage : IMAPIProp {
    IEnumerable<IMAPIProp> GetRecipientTable();

    IEnumerable<IMAPIProp> GetAttachmentTable();
  }

  /// <summary>
  /// Names each property as Outlook's property accessor does, ".../proptag/0x0037001F" for a tag,
  /// ".../id/{set}/8208001F" or ".../string/{set}/Keywords" for a named property, and gives named
  /// properties their IDs from 0x8000 on, in the order they are asked for.
  /// </summary>
  public abstract class MAPIProp : IMAPIProp {
    private const string Schema = "http://schemas.microsoft.com/mapi/";
    private readonly List<string> m_names = new List<string>();

    public object GetProp(uint ulPropTag) {
      int id = (int)(ulPropTag >> 16);
      return GetProp(id < 0x8000 ? Schema + "proptag/0x" + ulPropTag.ToString("X8") : m_names[id - 0x8000]);
    }

    public uint GetIDFromName(Guid propSet, object name, ushort propType) {
      string set = "{" + propSet.ToString().ToUpperInvariant() + "}/";
      string schemaName = name is int ? Schema + "id/" + set + ((int)name).ToString("X4") + propType.ToString("X4") : Schema + "string/" + set + name;
      int index = m_names.IndexOf(schemaName);
      if (index < 0) {
        index = m_names.Count;
        m_names.Add(schemaName);
      }
      return (uint)(0x8000 + index) << 16 | propType;
    }

    protected abstract object GetProp(string schemaName);
  }

  /// <summary>
  /// An item of the running Outlook (or a recipient or attachment of one), read through its
  /// property accessor.
  /// </summary>
  public sealed class OutlookMessage : MAPIProp, IMessage {
    private readonly dynamic m_item;

    public OutlookMessage(object item) {
      m_item = item;
    }

    public IEnumerable<IMAPIProp> GetRecipientTable() {
      foreach (object recipient in m_item.Recipients) {
        yield return new OutlookMessage(recipient);
      }
    }

    public IEnumerable<IMAPIProp> GetAttachmentTable() {
      foreach (object attachment in m_item.Attachments) {
        yield return new OutlookMessage(attachment);
      }
    }

    protected override object GetProp(string schemaName) {
      try {
        return ((PropertyAccessor)m_item.PropertyAccessor).GetProperty(schemaName);
      }
      catch (COMException) {
        // MAPI_E_NOT_FOUND: the item has no such property.
        return null;
      }
    }
  }
}
