// Stands in for the Lync SDK's contacts (Microsoft.Lync.Model Contact, ContactManager, ContactSubscription and
// their enums): a contact answers from the information it holds, the manager of a client that is not signed in to
// a directory finds no one, and a subscription keeps the contacts and information types it was given. The enum
// values are the SDK's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Lync.Model
{
    public enum ContactAvailability
    {
        Invalid = -1,
        None = 0,
        Free = 3500,
        FreeIdle = 5000,
        Busy = 6500,
        BusyIdle = 7500,
        DoNotDisturb = 9500,
        TemporarilyAway = 12500,
        Away = 15500,
        Offline = 18500,
    }

    public enum ContactInformationType
    {
        Availability = 8,
        Title = 14,
        Department = 16,
        Location = 19,
        Photo = 24,
    }

    public enum ContactSubscriptionRefreshRate
    {
        Low = 0,
        High = 1,
    }

    public class Contact
    {
        private readonly Dictionary<ContactInformationType, object> information = new Dictionary<ContactInformationType, object>();

        public Contact(string uri)
        {
            Uri = uri;
        }

        public event EventHandler<ContactInformationChangedEventArgs> ContactInformationChanged;

        public string Uri { get; }

        public object GetContactInformation(ContactInformationType contactInformationType)
        {
            object value;
            if (!information.TryGetValue(contactInformationType, out value))
            {
                throw new ItemNotFoundException(contactInformationType + " is not available for " + Uri);
            }

            return value;
        }
    }

    public class ContactInformationChangedEventArgs : EventArgs
    {
    }

    public class SearchResults
    {
        public SearchResults(IList<Contact> contacts)
        {
            Contacts = contacts;
        }

        public IList<Contact> Contacts { get; }
    }

    public class ContactManager
    {
        public ContactSubscription CreateSubscription()
        {
            return new ContactSubscription();
        }

        public IAsyncResult BeginSearch(string searchString, AsyncCallback contactsAndGroupsCallback, object state)
        {
            var search = Task.Factory.StartNew(s => new SearchResults(new List<Contact>()), state);
            if (contactsAndGroupsCallback != null)
            {
                search.ContinueWith(t => contactsAndGroupsCallback(t));
            }

            return search;
        }

        public SearchResults EndSearch(IAsyncResult asyncResult)
        {
            return ((Task<SearchResults>)asyncResult).Result;
        }
    }

    public class ContactSubscription
    {
        private readonly List<Contact> contacts = new List<Contact>();
        private readonly List<ContactInformationType> subscribed = new List<ContactInformationType>();

        public IList<Contact> Contacts
        {
            get { return contacts.ToList(); }
        }

        public void AddContacts(IEnumerable<Contact> contactList)
        {
            contacts.AddRange(contactList.Except(contacts));
        }

        public void RemoveContact(Contact contact)
        {
            contacts.Remove(contact);
        }

        public void Subscribe(ContactSubscriptionRefreshRate subscriptionRefreshRate, IEnumerable<ContactInformationType> contactInformationTypes)
        {
            subscribed.Clear();
            subscribed.AddRange(contactInformationTypes);
        }

        public void Unsubscribe()
        {
            subscribed.Clear();
        }
    }
}
