/*
 * Connects to the running Lync client and keeps one LyncContact per email address, keyed
 * case-insensitively and guarded by a lock. A loading pass calls BeginLoadingContacts to clear the
 * cache, GetLyncContact for each address, then FinishLoadingContacts to subscribe the found
 * contacts to availability and photo updates. Sign-in and sign-out reset the cache. Announcements
 * from the manager and its contacts are relayed through one Announce event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Lync.Model;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Search.Graph
{
	public class LyncContactsManager : IDisposable, IReporter
	{
		private LyncClient client;
		private bool signedIn;
		private ContactSubscription subscription;
		private bool disposed;

		public event EventHandler<ReportEventArgs> Announce;

		public LyncClient Client
		{
			get
			{
				CheckDisposed();
				return this.client;
			}
		}

		public IDictionary<string, LyncContact> Contacts
		{
			get
			{
				CheckDisposed();
				return this.contacts;
			}
		}

		public void InitializeConnections()
		{
			CheckDisposed();
			
			try
			{
				// If GetClient fails with either exception type below, client stays null and
				// contacts are created without a client.
				this.client = LyncClient.GetClient();
				this.subscription = this.client.ContactManager.CreateSubscription();
			}
			catch (ClientNotFoundException ex)
			{
				OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.System, "No suitable Lync client found", ex.Message)); // Not localized
			}
			catch (InvalidCastException ex)
			{
				OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.System, "An incompatible version of Lync is installed", ex.Message)); // Not localized
			}
			if (this.client != null)
			{
				// Captured here and refreshed by Reset; GetLyncContact hands the client to new
				// contacts only while this is true.
				this.signedIn = (this.client.State == ClientState.SignedIn);
				this.client.StateChanged += LyncClient_StateChanged;
			}
		}

		public void Reset()
		{
			CheckDisposed();
			
			lock (this.contactsLock)
			{
				if (this.subscription != null)
				{
					// Stops subscription updates before the cached contacts are removed and
					// disposed; a disposed LyncContact throws if it is read again.
					this.subscription.Unsubscribe();
					foreach (var contact in this.subscription.Contacts)
					{
						this.subscription.RemoveContact(contact);
					}
				}
				foreach (var contact in this.contacts.Values)
				{
					contact.Announce -= RelayAnnounce;
					contact.Dispose();
				}
				this.contacts.Clear();
				// Recomputed because Reset runs on client state changes, so contacts created after
				// sign-in get the client and search.
				this.signedIn = (Client != null) && (Client.State == ClientState.SignedIn);
			}
		}

		public void BeginLoadingContacts()
		{
			CheckDisposed();
			Reset();
		}

		public void FinishLoadingContacts()
		{
			CheckDisposed();
			
			if (this.subscription != null)
			{
				List<LyncContact> values;
				lock (this.contactsLock)
				{
					// The snapshot is taken under the lock, but Contact is read outside it. That
					// getter blocks until each search finishes and would otherwise hold up
					// GetLyncContact.
					values = this.Contacts.Values.ToList();
				}
				var contacts = values.Select(value =>
						new {value, contact = value.Contact}).Where(e => e.contact != null).Select(e => e.contact).ToList();
				this.subscription.AddContacts(contacts);

				var informationTypes = new ContactInformationType[] {ContactInformationType.Availability, ContactInformationType.Photo};
				this.subscription.Subscribe(ContactSubscriptionRefreshRate.High, informationTypes);
			}
		}

		public LyncContact GetLyncContact(string emailAddress)
		{
			CheckDisposed();

			lock (this.contactsLock)
			{
				LyncContact contact;
				if (this.contacts.TryGetValue(emailAddress, out contact))
				{
					return contact;
				}

				// Get-or-add runs under the lock, so concurrent callers with the same address
				// share one instance and one search.
				contact = new LyncContact(emailAddress, (this.signedIn) ? this.Client : null);
				contact.Announce += RelayAnnounce;
				this.Contacts.Add(emailAddress, contact);
				return contact;
			}
		}

		/// <summary>
		/// Releases resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false for unmanaged only.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				Reset();

				disposed = true;
			}
		}

		private void LyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
		{
			CheckDisposed();
			
			switch (e.NewState)
			{
				case ClientState.SignedOut:
					// Both transitions drop every cached contact; other states leave the cache
					// alone.
					Reset();
					break;
				case ClientState.SignedIn:
					Reset();
					break;
			}
		}

		/// <summary>
		/// Raises the Announce event.
		/// </summary>
		/// <param name="message">Message to announce.</param>
		private void OnAnnounce(Report message)
		{
			CheckDisposed();
			RelayAnnounce(this, new ReportEventArgs(message));
		}

		/// <summary>
		/// Relays announcements from components.
		/// </summary>
		/// <param name="sender">Source of the announcement.</param>
		/// <param name="e">Report issued by the source.</param>
		private void RelayAnnounce(object sender, ReportEventArgs e)
		{
			CheckDisposed();
			var handler = Announce;
			if (handler != null)
			{
				// Passes the original sender through, so a contact's report keeps the contact as
				// its source.
				handler(sender, e);
			}
		}

		/// <summary>
		/// Throws an exception if this object has been disposed.
		/// </summary>
		private void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		/// <summary>
		/// Differently cased spellings of one address map to the same entry.
		/// </summary>
		private readonly Dictionary<string, LyncContact> contacts = new Dictionary<string, LyncContact>(StringComparer.OrdinalIgnoreCase);

		private readonly object contactsLock = new object();
	}
}
