/*
 * Shows ValvaRo's fixed notices and the dialog that edits the comment stored on Outlook items. The
 * list overload totals the selection and reads an existing comment to pre-fill the dialog only
 * when exactly one item is selected. If the user confirms, it writes the same comment to every
 * item, fetching each COM object from its stub and releasing it once it is done. The single-object
 * overload reads and writes one item directly by its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.FilingUI.Model;
using Pellenex.UserInterface;

using OutlookMethods = Pellenex.ValvaRo.FilingUI.OutlookMethods;

namespace Pellenex.ValvaRo.Managed
{
	/// <summary>
	/// Static entry points the add-in calls to show ValvaRo notices and the comment dialog.
	/// </summary>
	public static class UIHelper
	{
		/// <summary>
		/// Shows a fixed notice through CustomMessageBox, with the product name as title, the
		/// failure text and a second line of follow-up guidance.
		/// </summary>
		public static void ShowStartupProblemMessage()
		{
			CustomMessageBox.Show( "ValvaRo", "ValvaRo module communication failure. Please restart Outlook or reboot.", "If the error persists, please contact the support team." );
		}

		public static void ShowTemporaryMessage()
		{
			CustomMessageBox.Show( "ValvaRo", "Under construction!", "Temporary" );
		}

		/// <summary>
		/// With an empty selection the dialog is never shown. The pre-fill comes from
		/// GetCommentIfSingleItemSelected, so several items start from an empty text; for example,
		/// 2 mail items and 1 meeting give itemCount 3 and an empty comment.
		/// </summary>
		public static void LaunchCommentDialog( List<MailItemStub> mailItemStubs, List<MeetingItemStub> meetingItemStubs, List<ReportItemStub> reportItemStubs )
		{
			int itemCount = mailItemStubs.Count + meetingItemStubs.Count + reportItemStubs.Count;
			if ( itemCount > 0 )
			{
				string comment = GetCommentIfSingleItemSelected( mailItemStubs, meetingItemStubs, reportItemStubs );

				using ( CommentDialog commentDialog = new CommentDialog( comment, itemCount ) )
				{
					// Any result other than OK leaves every item unchanged.
					if ( System.Windows.Forms.DialogResult.OK == commentDialog.ShowDialog() )
					{
						comment = commentDialog.Comment;

						foreach ( MailItemStub mailItemStub in mailItemStubs )
						{
							MailItem mailItem = mailItemStub.GetMailItem();
							// A stub whose item cannot be fetched is skipped, and the loop carries
							// on with the next stub.
							if ( mailItem != null )
							{
								try
								{
									OutlookMethods.Message.SetComment( mailItem, comment );
								}
								finally
								{
									// The release sits in finally, so the COM reference is dropped
									// even when SetComment throws. The exception still leaves the
									// loop, so any later items are not written.
									if ( Marshal.IsComObject( mailItem ) ) Marshal.ReleaseComObject( mailItem );
								}
							}
						}

						foreach ( MeetingItemStub meetingItemStub in meetingItemStubs )
						{
							MeetingItem meetingItem = meetingItemStub.GetItem();
							if ( meetingItem != null )
							{
								try
								{
									OutlookMethods.Message.SetComment( meetingItem, comment );
								}
								finally
								{
									if ( Marshal.IsComObject( meetingItem ) ) Marshal.ReleaseComObject( meetingItem );
								}
							}
						}

						foreach ( ReportItemStub reportItemStub in reportItemStubs )
						{
							ReportItem reportItem = reportItemStub.GetReportItem();
							if ( reportItem != null )
							{
								try
								{
									OutlookMethods.Message.SetComment( reportItem, comment );
								}
								finally
								{
									if ( Marshal.IsComObject( reportItem ) ) Marshal.ReleaseComObject( reportItem );
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches the item against MailItem, MeetingItem and ReportItem in that order and shows
		/// the dialog for one item. An object of any other type shows nothing. The item is not
		/// released here.
		/// </summary>
		public static void LaunchCommentDialog( object item )
		{
			string comment = string.Empty;
			if ( item is MailItem )
			{
				MailItem mailItem = item as MailItem;
				// The existing comment is read through the item's PropertyAccessor and pre-fills
				// the dialog.
				comment = OutlookMethods.Message.GetComment( mailItem.PropertyAccessor );

				using ( CommentDialog commentDialog = new CommentDialog( comment, 1 ) )
				{
					if ( System.Windows.Forms.DialogResult.OK == commentDialog.ShowDialog() )
					{
						comment = commentDialog.Comment;
						OutlookMethods.Message.SetComment( mailItem, comment );
					}
				}
			}
			else if ( item is MeetingItem )
			{
				MeetingItem meetingItem = item as MeetingItem;
				comment = OutlookMethods.Message.GetComment( meetingItem.PropertyAccessor );

				using ( CommentDialog commentDialog = new CommentDialog( comment, 1 ) )
				{
					if ( System.Windows.Forms.DialogResult.OK == commentDialog.ShowDialog() )
					{
						comment = commentDialog.Comment;
						OutlookMethods.Message.SetComment( meetingItem, comment );
					}
				}
			}
			else if ( item is ReportItem )
			{
				ReportItem mailItem = item as ReportItem;
				comment = OutlookMethods.Message.GetComment( mailItem.PropertyAccessor );

				using ( CommentDialog commentDialog = new CommentDialog( comment, 1 ) )
				{
					if ( System.Windows.Forms.DialogResult.OK == commentDialog.ShowDialog() )
					{
						comment = commentDialog.Comment;
						OutlookMethods.Message.SetComment( mailItem, comment );
					}
				}
			}
		}

		// Returns the comment for single item selection.
		private static string GetCommentIfSingleItemSelected( List<MailItemStub> mailItemStubs, List<MeetingItemStub> meetingItemStubs, List<ReportItemStub> reportItemStubs )
		{
			string comment = string.Empty;

			// Only a total of exactly one item is read. Any other total returns the empty string
			// without touching COM.
			if ( ( mailItemStubs.Count + meetingItemStubs.Count + reportItemStubs.Count ) == 1 )
			{
				// Since the total is one, exactly one list holds the item. The else-if chain finds
				// that list.
				if ( mailItemStubs.Count == 1 )
				{
					MailItem mailItem = mailItemStubs[ 0 ].GetMailItem();
					// If the stub returns null, the result stays the empty string.
					if ( mailItem != null )
					{
						try
						{
							comment = OutlookMethods.Message.GetComment( mailItem.PropertyAccessor );
						}
						finally
						{
							if ( Marshal.IsComObject( mailItem ) ) Marshal.ReleaseComObject( mailItem );
						}
					}
				}
				else if ( meetingItemStubs.Count == 1 )
				{
					MeetingItem meetingItem = meetingItemStubs[ 0 ].GetItem();
					if ( meetingItem != null )
					{
						try
						{
							comment = OutlookMethods.Message.GetComment( meetingItem.PropertyAccessor );
						}
						finally
						{
							if ( Marshal.IsComObject( meetingItem ) ) Marshal.ReleaseComObject( meetingItem );
						}
					}
				}
				else if ( reportItemStubs.Count == 1 )
				{
					ReportItem reportItem = reportItemStubs[ 0 ].GetReportItem();
					if ( reportItem != null )
					{
						try
						{
							comment = OutlookMethods.Message.GetComment( reportItem.PropertyAccessor );
						}
						finally
						{
							if ( Marshal.IsComObject( reportItem ) ) Marshal.ReleaseComObject( reportItem );
						}
					}
				}
			}

			// The result is empty when several items are selected or the single item could not be
			// fetched.
			return comment;
		}
	}
}
