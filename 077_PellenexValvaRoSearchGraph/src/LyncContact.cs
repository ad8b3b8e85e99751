/*
 * Wraps the Lync contact for one email address, starting an asynchronous directory search at
 * construction. Its photo, contact card and availability are built lazily on first read after the
 * search succeeds. The search callback and contact-information changes set per-item rebuild flags
 * and raise StatusChanged, so subscribers re-read the properties and rebuild whatever is flagged.
 * A photo that is not yet ready is retried by a one-shot timer that raises StatusChanged again
 * after five seconds. Reads of Contact block until the search callback has run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Timers;
using Timer = System.Timers.Timer;
using Pellenex.Diagnostics;
using Media = System.Windows.Media;
using Microsoft.Lync.Model;

namespace Pellenex.ValvaRo.Search.Graph
{
	public class LyncContact : IDisposable, IReporter
	{
		private readonly string emailAddress;
		private readonly LyncClient client;

		private IAsyncResult contactSearch;
		/// <summary>
		/// Set in the search callback's finally block, so waiters are released whether or not a
		/// contact was found.
		/// </summary>
		private readonly System.Threading.ManualResetEvent contactSearchDone = new System.Threading.ManualResetEvent(false);
		private Contact contact;
		/// <summary>
		/// True while a search is pending; it stays true if the search finds no contact, and
		/// Contact then returns null after waiting.
		/// </summary>
		private bool buildContact;

		private Media.Imaging.BitmapImage image;
		private bool buildImage;
		private Timer imageTimer;

		private string contactCard;
		private bool buildContactCard;

		private ContactAvailability contactAvailability;
		private bool buildContactAvailability;

		private bool disposed;

		public LyncContact(string emailAddress, LyncClient client)
		{
			if (string.IsNullOrWhiteSpace(emailAddress))
			{
				throw new ArgumentNullException("emailAddress");
			}

			this.emailAddress = emailAddress;
			this.client = client;
			// Without a client no search starts and every build flag stays false, so all
			// properties return their defaults.
			this.buildContact = (this.client != null);
			if (this.buildContact)
			{
				BuildContact();
			}
		}

		public event EventHandler<EventArgs> StatusChanged;

		public event EventHandler<ReportEventArgs> Announce;

		public Contact Contact
		{
			get
			{
				CheckDisposed();
				if (this.buildContact)
				{
					// WaitOne with no timeout blocks until the search callback signals; the wait
					// is skipped when no search was started.
					while (!this.contactSearchDone.WaitOne())
					{
						;
					}
				}
				return this.contact;
			}
		}

		public Media.Imaging.BitmapImage Image
		{
			get
			{
				CheckDisposed();
				if (this.buildImage)
				{
					BuildImage();
				}
				return this.image;
			}
		}

		public string ContactCard
		{
			get
			{
				CheckDisposed();
				if (this.buildContactCard)
				{
					BuildContactCard();
				}
				return this.contactCard;
			}
		}

		public ContactAvailability ContactAvailability
		{
			get
			{
				CheckDisposed();
				if (this.buildContactAvailability)
				{
					BuildContactAvailability();
				}
				return this.contactAvailability;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				if (this.imageTimer != null)
				{
					this.imageTimer.Dispose();
				}
				if (this.contact != null)
				{
					this.contact.ContactInformationChanged -= Contact_ContactInformationChanged;
				}

				disposed = true;
			}
		}

		protected void OnAnnounce(Report message)
		{
			CheckDisposed();
			EventHandler<ReportEventArgs> handler = Announce;
			if (handler != null)
			{
				handler(this, new ReportEventArgs(message));
			}
		}

		private void BuildContactAvailability()
		{
			CheckDisposed();
			if (!this.buildContactAvailability)
			{
				throw new InvalidOperationException("No contact availability request necessary");
			}

			try
			{
				// If the client is not signed in, the previous value is kept, but the flag is
				// still cleared, so no new request happens until contact information changes.
				this.contactAvailability = (ContactAvailability)this.contact.GetContactInformation(ContactInformationType.Availability);
			}
			catch (NotSignedInException)
			{
				// Assume that the contact is unavailable.
			}

			this.buildContactAvailability = false;
		}

		private void BuildContactCard()
		{
			CheckDisposed();
			if (!this.buildContactCard)
			{
				throw new InvalidOperationException("No contact card request necessary");
			}

			// This reads through the Contact property, so it waits for the search. The card shows
			// location on one line and "department, title" on the next.
			this.contactCard = string.Format(CultureInfo.InvariantCulture, // Not localized
				"{0}\n{1}, {2}",
				Contact.GetContactInformation(ContactInformationType.Location),
				Contact.GetContactInformation(ContactInformationType.Department),
				Contact.GetContactInformation(ContactInformationType.Title));

			this.buildContactCard = false;
		}

		private void BuildContact()
		{
			CheckDisposed();
			if (!this.buildContact)
			{
				throw new InvalidOperationException("No contact request necessary");
			}
			if (this.client == null)
			{
				throw new InvalidOperationException("Lync client is unavailable");
			}

			contactSearch = this.client.ContactManager.BeginSearch(this.emailAddress, result =>
				{
					try
					{
						OnAnnounce(new Report(ReportLevelType.Information, this, "Finding contact", this.emailAddress)); // Not localized
						var searchResults = this.client.ContactManager.EndSearch(result);
						var contacts = searchResults.Contacts;
						// The flags are raised only when at least one match comes back, which is
						// what makes the lazy getters do anything.
						if (contacts.Count > 0)
						{
							// Assume that the first contact is correct.
							this.contact = contacts[0];
							this.contact.ContactInformationChanged += Contact_ContactInformationChanged;
							this.buildContact = false;
							this.buildImage = true;
							this.buildContactCard = true;
							this.buildContactAvailability = true;
							OnStatusChanged();
						}
					}
					finally
					{
						this.contactSearchDone.Set();
					}
				}, null);
		}

		private void BuildImage()
		{
			CheckDisposed();
			if (!this.buildImage)
			{
				throw new InvalidOperationException("No image request necessary");
			}
			if (this.contact == null)
			{
				throw new InvalidOperationException("Contact is unavailable");
			}

			OnAnnounce(new Report(ReportLevelType.Information, this, "Building contact image", this.emailAddress)); // Not localized
			try
			{
				using (var source = (Stream) this.contact.GetContactInformation(ContactInformationType.Photo))
				{
					this.image = new Media.Imaging.BitmapImage();
					try
					{
						this.image.BeginInit();
						try
						{
							// OnLoad decodes the whole stream during EndInit, so the bitmap stays
							// usable after the using block disposes the stream.
							this.image.CacheOption = Media.Imaging.BitmapCacheOption.OnLoad;
							this.image.StreamSource = source;
						}
						finally
						{
							this.image.EndInit();
						}

						try
						{
							// A frozen bitmap can be read from threads other than the one that
							// built it; failure to freeze is ignored and the unfrozen image is
							// kept.
							if (this.image.CanFreeze && !this.image.IsFrozen)
							{
								this.image.Freeze();
							}
						}
						catch (InvalidOperationException)
						{
							// Ignore.
						}
						this.buildImage = false;
					}
					catch
					{
						// A half-initialized bitmap is dropped before the exception leaves, so the
						// catches below see image as null.
						this.image = null;
						throw;
					}
				}
			}
			catch (NotReadyException)
			{
				// The flag stays true so a later read retries. Only the first NotReadyException
				// creates the timer, and with AutoReset off it fires once.
				if (this.imageTimer == null)
				{
					OnAnnounce(new Report(ReportLevelType.Information, this, "Starting image retry timer", this.emailAddress)); // Not localized
					this.imageTimer = new Timer();
					this.imageTimer.AutoReset = false;
					this.imageTimer.Elapsed += ImageTimer_Elapsed;
					this.imageTimer.Interval = 5000; // in milleseconds
					this.imageTimer.Start();
				}
			}
			catch (ItemNotFoundException)
			{
				OnAnnounce(new Report(ReportLevelType.Information, this, "No image available", this.emailAddress)); // Not localized
				// Clearing the flag here makes a missing photo permanent: Image returns null
				// without further requests.
				this.buildImage = false;
			}
			catch (LyncClientException ex)
			{
				var message = string.Format(CultureInfo.InvariantCulture, // Not localized
					"Lync client exception during image extraction: {0}", ex.Message);
				OnAnnounce(new Report(ReportLevelType.Error, this, message, this.emailAddress));
				this.buildImage = false;
			}
		}
		
		private void ImageTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			CheckDisposed();
			OnStatusChanged();

			// The timer only raises StatusChanged; a subscriber reading Image does the retry. The
			// timer is disposed once that read has succeeded or given up.
			if (!buildImage && this.imageTimer != null)
			{
				this.imageTimer.Dispose();
			}
		}

		private void Contact_ContactInformationChanged(object sender, ContactInformationChangedEventArgs e)
		{
			CheckDisposed();
			OnAnnounce(new Report(ReportLevelType.Information, this, "Contact information changed", this.emailAddress)); // Not localized
			// The photo flag is not touched here; only the card and availability are rebuilt on
			// the next read.
			this.buildContactCard = true;
			this.buildContactAvailability = true;
			OnStatusChanged();
		}

		private void OnStatusChanged()
		{
			CheckDisposed();
			EventHandler<EventArgs> handler = StatusChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}
	}
}
