using System;
using Pellenex.Diagnostics;

namespace Cyredor.Search
{
	//
	// Provices information about well-known locations related to an index
	public abstract class IndexLocation: IReporter
	{
		//
		// String used to identify the vendor of the executable that opens the index
		public string CompanyName
		{
			get
			{
				// Each value is built once on first access and cached; a null from the Build
				// method is not cached and causes another build on the next access.
				if (m_companyName == null)
				{
					m_companyName = BuildCompanyName();
				}
				return m_companyName;
			}
		}

		//
		// String used to identify the executable that opens the index
		public string ProductName
		{
			get
			{
				if (m_productName == null)
				{
					m_productName = BuildProductName();
				}
				return m_productName;
			}
		}

		//
		// Path to the directory where the executable stores the index
		public string IndexDirectory
		{
			get
			{
				if (m_indexDirectory == null)
				{
					m_indexDirectory = BuildIndexDirectory();
				}
				return m_indexDirectory;
			}
		}

		//
		// The directory used to store the index
		public string RootDirectory
		{
			get
			{
				if (m_rootDirectory == null)
				{
					m_rootDirectory = BuildRootDirectory();
				}
				return m_rootDirectory;
			}
		}

		//
		// The directory used to store backups of the index
		public string BackupDirectory
		{
			get
			{
				if (m_backupDirectory == null)
				{
					m_backupDirectory = BuildBackupDirectory();
				}
				return m_backupDirectory;
			}
		}

		//
		// Notifies observers when a message is sent to a progress meter.
		public virtual event EventHandler<ReportEventArgs> Announce;

		//
		// Handles announce dispatching
		//
		// Parameters:
		//   value:
		//     Report to announce
		protected virtual void OnAnnounce(Report message)
		{
			OnAnnounce(
				this,
				new ReportEventArgs(message));
		}

		//
		// Handles announce dispatching
		//
		// Parameters:
		//   sender:
		//     Object that is announcing the message
		//
		//   value:
		//     Report to announce
		protected virtual void OnAnnounce(object sender, ReportEventArgs e)
		{
			// Copying the delegate to a local first would prevent a race if a handler unsubscribes
			// between the check and the call.
			if (Announce != null)
			{
				Announce.Invoke(sender, e);
			}
		}

		//
		// Builds an new instance of the IndexLocation class
		protected IndexLocation()
		{
		}

		//
		// Builds an instance of the CompanyName property
		protected abstract string BuildCompanyName();

		//
		// Builds an instance of the ProductNam epoperty
		protected abstract string BuildProductName();

		//
		// Builds an instance of the IndexDirectory property
		protected abstract string BuildIndexDirectory();

		//
		// Build an instance of the RootDirectory property
		protected abstract string BuildRootDirectory();

		//
		// Build an instance of the BackupDirectory property
		protected abstract string BuildBackupDirectory();

		//
		// String used to identify the vendor of the executable that opens the index
		private string m_companyName;

		//
		// String used to identify the executable that opens the index
		private string m_productName;

		//
		// Path to the directory where the executable stores the index
		private string m_indexDirectory;

		//
		// The directory used to store the index
		private string m_rootDirectory;

		//
		// The directory used to store backups of the index
		private string m_backupDirectory;
	}
}
