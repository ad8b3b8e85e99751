// Stands in for Outlook's recipients and address entries (Microsoft.Office.Interop.Outlook.Recipients,
// Recipient, AddressEntry): the people an item is addressed to, each with the address-book entry of
// that address.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Recipients : IEnumerable
    {
        int Count { get; }

        Recipient this[object Index] { get; }

        Recipient Add(string Name);

        void Remove(int Index);
    }

    public interface Recipient
    {
        string Name { get; }

        string Address { get; }

        int Type { get; set; }

        AddressEntry AddressEntry { get; }

        PropertyAccessor PropertyAccessor { get; }

        bool Resolve();
    }

    public interface AddressEntry
    {
        string ID { get; }

        string Name { get; }

        string Address { get; }

        OlAddressEntryUserType AddressEntryUserType { get; }

        /// <summary>The Exchange user of an Exchange entry; null for others.</summary>
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeRemoteUserAddressEntry = 5,
        olSmtpAddressEntry = 30
    }

    public class RecipientsClass : Recipients
    {
        private readonly NameSpaceClass session;

        private readonly List<RecipientClass> recipients = new List<RecipientClass>();

        internal RecipientsClass(NameSpaceClass session)
        {
            this.session = session;
        }

        public int Count => recipients.Count;

        /// <summary>By 1-based position or by name.</summary>
        public Recipient this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return recipients.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("No recipient named " + name, unchecked((int)0x8004010F));
                }
                return recipients[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>A To recipient; a name with "@" is taken as its SMTP address.</summary>
        public Recipient Add(string Name)
        {
            return Add(Name, Name.Contains("@") ? Name : string.Empty, OlMailRecipientType.olTo);
        }

        public void Remove(int Index) => recipients.RemoveAt(Index - 1);

        public IEnumerator GetEnumerator() => recipients.ToArray().GetEnumerator();

        internal Recipient Add(string name, string address, OlMailRecipientType type)
        {
            var recipient = new RecipientClass(session, name, address, type);
            recipients.Add(recipient);
            return recipient;
        }

        internal string Names(OlMailRecipientType type)
        {
            return string.Join("; ", recipients.Where(r => r.Type == (int)type).Select(r => r.Name));
        }

        internal void Replace(OlMailRecipientType type, string names)
        {
            recipients.RemoveAll(r => r.Type == (int)type);
            foreach (string name in (names ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmed = name.Trim();
                if (trimmed.Length > 0)
                {
                    Add(trimmed, trimmed.Contains("@") ? trimmed : string.Empty, type);
                }
            }
        }
    }

    public class RecipientClass : Recipient
    {
        private readonly NameSpaceClass session;

        internal RecipientClass(NameSpaceClass session, string name, string address, OlMailRecipientType type)
        {
            this.session = session;
            Name = name;
            Address = address ?? string.Empty;
            Type = (int)type;
            PropertyAccessor = new PropertyAccessorClass(new Dictionary<int, (Func<object>, Action<object>)>
            {
                [0x3001] = (() => Name, null),
                [0x3003] = (() => Address, null),
                [0x0C15] = (() => Type, null),
                [0x39FE] = (() => Address.Contains("@") ? Address : null, null),
            });
        }

        public string Name { get; }

        public string Address { get; }

        /// <summary>An OlMailRecipientType value.</summary>
        public int Type { get; set; }

        public AddressEntry AddressEntry => session.AddressEntryFor(Name, Address);

        public PropertyAccessor PropertyAccessor { get; }

        /// <summary>True when the recipient has a mail address.</summary>
        public bool Resolve() => Address.Contains("@") || Name.Contains("@");
    }

    public class AddressEntryClass : AddressEntry
    {
        internal AddressEntryClass(string id, string name, string address)
        {
            ID = id;
            Name = name;
            Address = address;
        }

        public string ID { get; }

        public string Name { get; }

        public string Address { get; }

        /// <summary>This Outlook has no Exchange server: every entry is an internet address.</summary>
        public OlAddressEntryUserType AddressEntryUserType => OlAddressEntryUserType.olSmtpAddressEntry;

        public ExchangeUser GetExchangeUser() => null;
    }
}
