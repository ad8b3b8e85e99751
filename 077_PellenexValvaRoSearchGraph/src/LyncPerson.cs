/*
 * Extends a graph person with Lync presence. Whenever its LyncContact raises StatusChanged, the
 * status, contact card and photo are copied into change-notifying properties for binding. The
 * OnPropertyChanged override also announces dependent layout properties. SendMailCommand opens an
 * Outlook compose window addressed to the person and reports COM failures through Announce.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Media = System.Windows.Media;
using Pellenex.Diagnostics;
using Pellenex.Wpf;
using Microsoft.Lync.Model;
using Microsoft.Office.Interop.Outlook;
using Cyredor.Search;

namespace Pellenex.ValvaRo.Search.Graph
{
	public class LyncPerson : Person, IReporter
	{
		private ContactAvailability status;
		private string contactCard;
		private LyncContact lyncContact;
		private Media.Imaging.BitmapImage picture;

		public LyncPerson(string emailAddress, string name, LyncContact contact) : base(emailAddress, name)
		{
			if (contact == null)
			{
				throw new ArgumentNullException("contact");
			}

			this.lyncContact = contact;
			this.lyncContact.StatusChanged += LyncContact_StatusChanged;
		}

		public event EventHandler<ReportEventArgs> Announce;

		public ContactAvailability Status
		{
			get
			{
				return this.status;
			}
			set
			{
				if (this.status != value)
				{
					this.status = value;
					OnPropertyChanged("Status");
				}
			}
		}

		public string ContactCard
		{
			get
			{
				return this.contactCard;
			}
			set
			{
				if (this.contactCard != value)
				{
					this.contactCard = value;
					OnPropertyChanged("ContactCard");
				}
			}
		}

		public Visibility StatusVisibility
		{
			get
			{
				// Only ContactAvailability.None hides the status indicator.
				return (this.status != ContactAvailability.None)
					? Visibility.Visible
					: Visibility.Collapsed;
			}
		}

		public LyncContact LyncContact
		{
			get
			{
				return this.lyncContact;
			}
			set 
			{
				if (this.lyncContact != value)
				{
					if (this.lyncContact != null)
					{
						this.lyncContact.StatusChanged -= LyncContact_StatusChanged;
					}
					this.lyncContact = value;
					// The old contact is unhooked first, so a replaced contact no longer updates
					// this person.
					this.lyncContact.StatusChanged += LyncContact_StatusChanged;
					OnPropertyChanged("LyncContact");
				}
			}
		}

		public Media.Imaging.BitmapImage Picture
		{
			get
			{
				return this.picture;
			}
			set 
			{
				if (this.picture != value)
				{
					this.picture = value;
					OnPropertyChanged("Picture");
				}
			}
		}

		/// <summary>
		/// Assumes that people have a two-line display.
		/// </summary>
		public double PictureHeight
		{
			// Assumes twice the font size, point = 1/72"
			get
			{
				// Twice the name size scaled by 72/96: a NameFontSize of 16 gives 16 * 72 / 96 =
				// 12, so the picture is 24 high.
				return (this.NameFontSize * 72 / 96) * 2;
			}
		}

		public double StatusMargin
		{
			get
			{
				// For example, an EmailAddressFontSize of 12 gives a margin of 3.
				return (EmailAddressFontSize / 4);
			}
		}

		public ICommand SendMailCommand
		{
			get
			{
				// A new command instance is created on each read.
				return new RelayCommand<object>(SendMail);
			}
		}

		/// <summary>
		/// Notifies observers of changed properties.
		/// </summary>
		/// <param name="propertyName">Name of the property that has changed.</param>
		public override void OnPropertyChanged(string propertyName)
		{
 			base.OnPropertyChanged(propertyName);

			// Derived properties are re-announced when their source changes. The recursive calls
			// use names not listed here, so they stop after one level.
			switch (propertyName)
			{
				case "EmailAddressFontSize":
					OnPropertyChanged("StatusMargin");
					break;
				case "Status":
					OnPropertyChanged("StatusVisibility");
					break;
				case "NameFontSize":
					OnPropertyChanged("PictureHeight");
					break;
			}
		}

		private void LyncContact_StatusChanged(object sender, EventArgs e)
		{
			// Reading these properties is what makes the contact rebuild stale values. This
			// handler runs on whichever thread raised StatusChanged.
			this.Status = this.lyncContact.ContactAvailability;
			this.ContactCard = this.lyncContact.ContactCard;
			this.Picture = this.lyncContact.Image;
		}

		private void SendMail(object parameter)
		{
			try
			{
				// GetActiveObject attaches only to an Outlook instance that is already running; if
				// none is, it throws a COMException, which is reported as a warning.
				Microsoft.Office.Interop.Outlook.Application outlook = System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
				if (outlook != null)
				{
					try
					{
						MailItem message = outlook.CreateItem(OlItemType.olMailItem) as MailItem;
						try
						{
							message.To = this.EmailAddress;
							message.Display();
						}
						finally
						{
							// COM references are released in finally blocks, so they are freed
							// even when setting the recipient or displaying fails.
							Marshal.ReleaseComObject(message);
						}

					}
					finally
					{
						Marshal.ReleaseComObject(outlook);
					}
				}
			}
			catch (COMException ex)
			{
				OnAnnounce(new Report(ReportLevelType.Warning, this, ex.Message));
			}
		}

		/// <summary>
		/// Raises the Announce event.
		/// </summary>
		/// <param name="message">Message to announce.</param>
		private void OnAnnounce(Report message)
		{
			EventHandler<ReportEventArgs> handler = Announce;
			if (handler != null)
			{
				handler(this, new ReportEventArgs(message));
			}
		}
	}
}
