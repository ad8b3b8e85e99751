namespace Pellenex.ValvaRo.FilingUI.OutlookMethods
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Runtime.InteropServices;

	using Microsoft.Office.Interop.Outlook;

	using Pellenex.ValvaRo.FilingUI.Model;
	using Pellenex.ValvaRo.Text;

	/// <summary>
	/// Methods associated with outlook messages
	/// </summary>
	public static class Message
	{
		/// <summary>
		/// Returns the list of to recipients email addresses
		/// </summary>
		/// <param name="recipients">The Message from recipients</param>
		/// <returns>The list of email addresses</returns>
		public static ObservableCollection<string> GetToRecipientAddresses(Recipients recipients)
		{
			ObservableCollection<string> toRecipientAddresses = new ObservableCollection<string>();

			// Each recipient is released once it has been checked, including the ones that are not
			// To recipients.
			foreach (Recipient receipient in recipients)
			{
				try
				{
					if (receipient.Type == (int)OlMailRecipientType.olTo)
					{
						toRecipientAddresses.Add(GetSMTPAddress(receipient));
					}
				}
				finally
				{
					if (Marshal.IsComObject(receipient)) Marshal.ReleaseComObject(receipient);
				}
			}

			return toRecipientAddresses;
		}

		/// <summary>
		/// Gets the sender SMTP address.
		/// </summary>
		/// <param name="mailItem">The mail item.</param>
		/// <returns>Sender's SMTP address.</returns>
		public static string GetSenderSmtpAddress(_MailItem mailItem)
		{
			string senderAddress = string.Empty;
			NameSpace outlookNameSpace = mailItem.Application.GetNamespace("MAPI");
			// Exchange senders ("EX") are resolved through the address book to their primary SMTP
			// address. A COM failure there is logged and the code falls back to the raw sender
			// address, then to the display name.
			if (string.Compare(mailItem.SenderEmailType, "EX", StringComparison.OrdinalIgnoreCase) == 0)
			{
				Recipient sentOnBehalfRecipient = outlookNameSpace.CreateRecipient(mailItem.SenderEmailAddress);
				try
				{
					ExchangeUser recipientEntryUser = sentOnBehalfRecipient.AddressEntry.GetExchangeUser();
					if (recipientEntryUser != null)
					{
						try
						{
							senderAddress = recipientEntryUser.PrimarySmtpAddress;
						}
						finally
						{
							if (Marshal.IsComObject(recipientEntryUser)) Marshal.ReleaseComObject(recipientEntryUser);
						}
					}
					else
					{
						senderAddress = GetSMTPAddress(sentOnBehalfRecipient);
					}
				}
				catch (COMException comEx)
				{
					ManagedAddInLogger.Instance.Log(
						addin.WARNING_UNABLE_TO_GET_EXUSER, comEx, Diagnostics.ReportLevelType.Debug);
				}
				finally
				{
					if (Marshal.IsComObject(sentOnBehalfRecipient)) Marshal.ReleaseComObject(sentOnBehalfRecipient);
				}
			}

			// These two fallbacks also cover non-Exchange senders. The result can be a display
			// name rather than an address.
			if (string.IsNullOrWhiteSpace(senderAddress))
			{
				senderAddress = mailItem.SenderEmailAddress;
			}

			if (string.IsNullOrWhiteSpace(senderAddress))
			{
				senderAddress = mailItem.SenderName;
			}

			ManagedAddInLogger.Instance.Profile();
			return senderAddress;
		}

		/// <summary>
		/// Gets the appointment organizer's SMTP address.
		/// </summary>
		/// <param name="appointmentItem">The appointment item.</param>
		/// <returns>Organizer's SMTP Address; <see cref="string.Empty"/> otherwise.</returns>
		public static string GetOrganizer(_AppointmentItem appointmentItem)
		{
			string organizer = string.Empty;
			PropertyAccessor propertyAccessor = null;
			try
			{
				string entryId = string.Empty;
				string propertytag = "http://schemas.microsoft.com/mapi/proptag/0x00410102";

				propertyAccessor = appointmentItem.PropertyAccessor;

				// Get the Entry ID
				entryId = propertyAccessor.BinaryToString(propertyAccessor.GetProperty(propertytag));

				// Get the Address Entry
				ExchangeUser exchangeUserOrganizer = appointmentItem.Application.Session.GetAddressEntryFromID(entryId).GetExchangeUser();

				// Retrieve the SMPT address
				if (exchangeUserOrganizer != null)
				{
					organizer = exchangeUserOrganizer.PrimarySmtpAddress;
				}
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
						addin.WARNING_UNABLE_TO_GET_PROPERTY + "pr_SENT_REPRESENTING_ENTRYID",
						comException,
						Diagnostics.ReportLevelType.Warning);
			}
			finally
			{
				if (propertyAccessor != null)
				{
					if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
				}
			}

			return organizer;
		}

		/// <summary>
		/// Method to check if the current outlook folder is Sent and the
		/// appointment is sent by the current user
		/// </summary>
		/// <param name="appointmentItem">the outlook appointment item</param>
		/// <returns>true if appointment was sent else false</returns>
		public static bool IsSentAppointment(AppointmentItem appointmentItem)
		{
			bool isSentAppointment = false;

			string organizer = GetOrganizer(appointmentItem);
			// This assumes an active explorer and an Exchange current user. A null anywhere in
			// this chain throws NullReferenceException, which is not caught here.
			string sender = appointmentItem.Application.ActiveExplorer().Session.CurrentUser.AddressEntry.GetExchangeUser().PrimarySmtpAddress;

			// An empty organizer never counts as sent. The comparison with the current user's
			// primary SMTP address is case-insensitive.
			if ((organizer != string.Empty) && (organizer.Equals(sender, StringComparison.OrdinalIgnoreCase)))
			{
				isSentAppointment = true;
			}

			return isSentAppointment;
		}

		/// <summary>
		/// Gets the sender SMTP address.
		/// </summary>
		/// <param name="meetingItem">The meeting item.</param>
		/// <returns>Sender's SMTP address.</returns>
		public static string GetSenderSmtpAddress(_MeetingItem meetingItem)
		{
			ManagedAddInLogger.Instance.Profile();
			string senderAddress = string.Empty;
			NameSpace outlookNameSpace = meetingItem.Application.GetNamespace("MAPI");
			// The meeting overload uses the same resolution and fallback order as the mail
			// overload.
			if (string.Compare(meetingItem.SenderEmailType, "EX", StringComparison.OrdinalIgnoreCase) == 0)
			{
				Recipient sentOnBehalfRecipient = outlookNameSpace.CreateRecipient(meetingItem.SenderEmailAddress);
				try
				{
					ExchangeUser recipientEntryUser = sentOnBehalfRecipient.AddressEntry.GetExchangeUser();
					if (recipientEntryUser != null)
					{
						try
						{
							senderAddress = recipientEntryUser.PrimarySmtpAddress;
						}
						finally
						{
							if (Marshal.IsComObject(recipientEntryUser)) Marshal.ReleaseComObject(recipientEntryUser);
						}
					}
					else
					{
						senderAddress = GetSMTPAddress(sentOnBehalfRecipient);
					}
				}
				catch (COMException comEx)
				{
					ManagedAddInLogger.Instance.Log(
						addin.WARNING_UNABLE_TO_GET_EXUSER, comEx, Diagnostics.ReportLevelType.Debug);
				}
				finally
				{
					if (Marshal.IsComObject(sentOnBehalfRecipient)) Marshal.ReleaseComObject(sentOnBehalfRecipient);
				}
			}

			if (string.IsNullOrWhiteSpace(senderAddress))
			{
				senderAddress = meetingItem.SenderEmailAddress;
			}

			if (string.IsNullOrWhiteSpace(senderAddress))
			{
				senderAddress = meetingItem.SenderName;
			}

			ManagedAddInLogger.Instance.Profile();
			return senderAddress;
		}

		/// <summary>
		/// Checks whether the item was sent or received by analysing the properties
		/// </summary>
		/// <param name="propertyAccessor">To get the message header</param>
		/// <returns>true if item was sent, false otherwise</returns>
		public static bool IsSentItem(PropertyAccessor propertyAccessor)
		{
			// The starting value is "sent". Each check below can only switch it to "received", so
			// an item with none of the inspected properties counts as sent.
			bool isSentItem = true;

			//The use legacy sent item algorithm will be 'false' in general.
			//If the initial NextGen detection algorithm fails for any environment settings
			//then this legacy flag can be turned 'on' to revert to the old detection method that we know works (although makes false-alarm when a new folder has been created just to 'send' messages.)
			if (Common.Registry.UserSettings.UseLegacySentItemAlgorithm)
			{
				//This is how we used to Determine a sent item - it worked before, it may be needed for backward compatibility
				isSentItem = string.IsNullOrEmpty(GetReceivedByName(propertyAccessor));
			}
			else
			{
				//NextGen sent item detection algorithm, detects sent item from SenderEntryId and Received By fields
				string senderEntryId = GetSenderEntryId(propertyAccessor);
				string receivedByEntryId = GetReceivedbyEntryId(propertyAccessor);
				// The item counts as received only when both entry ids are present and differ,
				// compared case-insensitively. An empty id on either side leaves the result
				// unchanged.
				if (!string.IsNullOrEmpty(senderEntryId) && !string.IsNullOrEmpty(receivedByEntryId) && !senderEntryId.Equals(receivedByEntryId, StringComparison.OrdinalIgnoreCase))
				{
					isSentItem = false;
				}

				//Either the previous algorithm or this does the job. Better to run both to be safe while detecting sent item.
				if (!string.IsNullOrEmpty(GetTransportHeaders(propertyAccessor)))
				{
					isSentItem = false;
				}
			}
			return isSentItem;
		}

		/// <summary>
		/// Checks if the message class id matches the defined criteria
		/// </summary>
		/// <param name="classID">The message class id</param>
		/// <param name="includeCriteria">The include list</param>
		/// <param name="excludeCriteria">The exclude list</param>
		/// <returns>true if the match, false otherwise</returns>
		public static bool IsMessageClassValid(string classID, List<string> includeCriteria, List<string> excludeCriteria)
		{
			bool isValidClassID = false;

			// A class id is valid only if it starts with at least one include prefix and with none
			// of the exclude prefixes. Both checks are case-insensitive. An empty include list
			// makes every class id invalid. A null classID or null list throws.
			foreach (string item in includeCriteria)
			{
				// The check is by prefix, so an include entry also matches every subclass that
				// extends it.
				if (classID.StartsWith(item, StringComparison.OrdinalIgnoreCase))
				{
					isValidClassID = true;
					break;
				}
			}

			if (isValidClassID)
			{
				foreach (string item in excludeCriteria)
				{
					if (classID.StartsWith(item, StringComparison.OrdinalIgnoreCase))
					{
						isValidClassID = false;
						break;
					}
				}
			}

			return isValidClassID;
		}

		/// <summary>
		/// Gets the property by tag.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="propertytag">The propertytag.</param>
		/// <param name="tagname">The tagname.</param>
		/// <returns>The value of the property tag</returns>
		public static string GetPropertyByTag(PropertyAccessor propertyAccessor, string propertytag, string tagname = null)
		{
			string valueOfProperty = string.Empty;
			string tag = "http://schemas.microsoft.com/mapi/proptag/" + propertytag;
			try
			{
				// The value is assigned straight to a string, so this only works for string-typed
				// property tags.
				valueOfProperty = propertyAccessor.GetProperty(tag);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + tagname + " " + propertytag,
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return valueOfProperty;
		}

		/// <summary>
		/// Gets the transport headers.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <returns>the transport headers</returns>
		public static string GetTransportHeaders(PropertyAccessor propertyAccessor)
		{
			string transportHeaders = string.Empty;
			string transportHeaderTag = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";
			try
			{
				transportHeaders = propertyAccessor.GetProperty(transportHeaderTag);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_TRANSPORT_MESSAGE_HEADERS",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return transportHeaders;
		}

		/// <summary>
		/// Gets a unique sender account id
		/// </summary>
		/// <param name="propertyAccessor">The message property</param>
		/// <returns>Entry ID value</returns>
		public static string GetSenderEntryId(PropertyAccessor propertyAccessor)
		{
			string senderEntryId = string.Empty;
			const string PidTagSenderEntryId = "http://schemas.microsoft.com/mapi/proptag/0x0C190102";

			try
			{
				senderEntryId = propertyAccessor.BinaryToString(propertyAccessor.GetProperty(PidTagSenderEntryId));
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_SENDER_ENTRYID",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return senderEntryId;
		}

		/// <summary>
		/// Gets a unique received by account id
		/// </summary>
		/// <param name="propertyAccessor">The message property</param>
		/// <returns>Entry ID value</returns>
		public static string GetReceivedbyEntryId(PropertyAccessor propertyAccessor)
		{
			string receivedByEntryId = string.Empty;
			const string PidTagReceivedByEntryId = "http://schemas.microsoft.com/mapi/proptag/0x003F0102";

			try
			{
				receivedByEntryId = propertyAccessor.BinaryToString(propertyAccessor.GetProperty(PidTagReceivedByEntryId));
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "pr_RECEIVED_BY_ENTRYID",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return receivedByEntryId;
		}

		/// <summary>
		/// Gets the received by name
		/// </summary>
		/// <param name="propertyAccessor">The message property</param>
		/// <returns>Display Name value</returns>
		public static string GetReceivedByName(PropertyAccessor propertyAccessor)
		{
			string receivedByName = string.Empty;
			const string PidTagReceivedByName = "http://schemas.microsoft.com/mapi/proptag/0x0040001F";

			try
			{
				receivedByName = propertyAccessor.GetProperty(PidTagReceivedByName);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "pr_RECEIVED_BY_NAME",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return receivedByName;
		}

		/// <summary>
		/// Gets the name of the sender.
		/// </summary>
		/// <param name="mailItemPropertyAccessor">The mail item property accessor.</param>
		/// <returns> Returns the name of the sender</returns>
		public static string GetSenderName(PropertyAccessor mailItemPropertyAccessor)
		{
			string senderName = string.Empty;
			string senderNameTag = "http://schemas.microsoft.com/mapi/proptag/0x0C1A001F";
			try
			{
				senderName = mailItemPropertyAccessor.GetProperty(senderNameTag);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_SENDER_NAME",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return senderName;
		}

		/// <summary>
		/// Gets the normalized subject.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <returns><see cref="string.Empty"/> if fails; normalized subject otherwise</returns>
		public static string GetNormalizedSubject(PropertyAccessor propertyAccessor)
		{
			string normalizedSubject = string.Empty;
			string normalizedSubjectTag = "http://schemas.microsoft.com/mapi/proptag/0x0E1D001F";

			try
			{
				normalizedSubject = propertyAccessor.GetProperty(normalizedSubjectTag);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_NORMALIZED_SUBJECT",
					comException,
					Diagnostics.ReportLevelType.Error);
			}

			return normalizedSubject;
		}

		/// <summary>
		/// Gets the notes from the message item
		/// </summary>
		/// <param name="propertyAccessor">The message property</param>
		/// <returns>Comment value if it did not fails; <see cref="string.Empty"/> otherwise</returns>
		public static string GetComment(PropertyAccessor propertyAccessor)
		{
			string comment = string.Empty;
			string commentTag = "http://schemas.microsoft.com/mapi/proptag/0x3004001F";

			try
			{
				comment = propertyAccessor.GetProperty(commentTag);
			}
			catch (COMException comException)
			{
				// A missing comment property is the normal case and is not logged. Any other COM
				// error is logged, and the method returns an empty string in both cases.
				const int PR_COMMENT_PROPERTY_NOT_FOUND = unchecked((int)0x8004010f);
				if (comException.ErrorCode != PR_COMMENT_PROPERTY_NOT_FOUND)
				{
					ManagedAddInLogger.Instance.Log(
						addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_COMMENT",
						comException,
						Diagnostics.ReportLevelType.Debug);
				}
			}

			return comment;
		}

		/// <summary>
		/// Updates a comment property for the mail item
		/// </summary>
		/// <param name="mailItem">The mail item.</param>
		/// <param name="comment">The comment to be updated</param>
		public static void SetComment(_MailItem mailItem, string comment)
		{
			PropertyAccessor propertyAccessor = mailItem.PropertyAccessor;
			try
			{
				// The property is written first and Save follows. Without Save the comment stays
				// only in memory.
				SetComment(propertyAccessor, comment);
				mailItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Updates a comment property for the meeting item
		/// </summary>
		/// <param name="meetingItem">The mail item.</param>
		/// <param name="comment">The comment to be updated</param>
		public static void SetComment(_MeetingItem meetingItem, string comment)
		{
			PropertyAccessor propertyAccessor = meetingItem.PropertyAccessor;
			try
			{
				SetComment(propertyAccessor, comment);
				meetingItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Updates a comment property for the report item
		/// the following report item includes: non delivery report, meeting response, meeting request
		/// </summary>
		/// <param name="reportItem">The report item.</param>
		/// <param name="comment">The comment to be updated</param>
		public static void SetComment(_ReportItem reportItem, string comment)
		{
			PropertyAccessor propertyAccessor = reportItem.PropertyAccessor;
			try
			{
				SetComment(propertyAccessor, comment);
				reportItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Updates a comment property for the Appointment Item
		/// </summary>
		/// <param name="appointmentItem">The mail item.</param>
		/// <param name="comment">The comment to be updated</param>
		public static void SetComment(_AppointmentItem appointmentItem, string comment)
		{
			PropertyAccessor propertyAccessor = appointmentItem.PropertyAccessor;
			try
			{
				SetComment(propertyAccessor, comment);
				appointmentItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Sets the categories the specified mail item.
		/// </summary>
		/// <param name="mailItem">The mail item.</param>
		/// <param name="categories">The categories.</param>
		public static void SetCategories(_MailItem mailItem, string categories)
		{
			PropertyAccessor propertyAccessor = mailItem.PropertyAccessor;
			try
			{
				SetCategories(propertyAccessor, categories, true);
				mailItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Updates a categories for the meeting item
		/// </summary>
		/// <param name="meetingItem">The meeting item.</param>
		/// <param name="categories">The categories.</param>
		public static void SetCategories(_MeetingItem meetingItem, string categories)
		{
			PropertyAccessor propertyAccessor = meetingItem.PropertyAccessor;
			try
			{
				SetCategories(propertyAccessor, categories, true);
				meetingItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Updates a categories for the Appointment Item
		/// </summary>
		/// <param name="appointmentItem">The appointment item.</param>
		/// <param name="categories">The categories.</param>
		public static void SetCategories(_AppointmentItem appointmentItem, string categories)
		{
			PropertyAccessor propertyAccessor = appointmentItem.PropertyAccessor;
			try
			{
				SetCategories(propertyAccessor, categories, true);
				appointmentItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Updates the categories the specified report item.
		/// </summary>
		/// <param name="reportItem">The report item.</param>
		/// <param name="categories">The categories.</param>
		public static void SetCategories(_ReportItem reportItem, string categories)
		{
			PropertyAccessor propertyAccessor = reportItem.PropertyAccessor;
			try
			{
				SetCategories(propertyAccessor, categories, true);
				reportItem.Save();
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Determines if Property exists
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>
		/// <c>true</c> if property exists; otherwise <c>false</c>.
		/// </returns>
		public static bool DoesCustomPropertyExist(PropertyAccessor propertyAccessor, string propertyName)
		{
			bool propertyExists = false;
			// Both named-property sets are tried, so the property counts as found if it is present
			// in either one. Failures are not logged, since a missing property is the expected
			// outcome here.
			string[] propSchemas = new[] { "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/", "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" };
			foreach (string propSchema in propSchemas)
			{
				if (DoesCustomPropertyExist(propertyAccessor, propSchema, propertyName, logException: false))
				{
					propertyExists = true;
					break;
				}
			}

			return propertyExists;
		}

		/// <summary>
		/// Determines whether the item carries task completion data.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <returns>
		///   <c>true</c> if one of the task completion properties has a value; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsTaskCompleteItem(PropertyAccessor propertyAccessor)
		{
			bool isTaskComplete = false;

			string schemaPrefix = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/";
			// The item counts as complete if either property holds a non-blank string. Exceptions
			// of any kind are ignored, so a property that is missing or unreadable is simply
			// skipped.
			string[] properties = new string[] { "811F001F", "8121001F" };

			foreach (string property in properties)
			{
				try
				{
					object propValue = propertyAccessor.GetProperty(schemaPrefix + property);
					if (propValue != null && !string.IsNullOrWhiteSpace(propValue as string))
					{
						isTaskComplete = true;
						break;
					}
				}
				catch (Exception)
				{
				}
			}

			return isTaskComplete;
		}

		/// <summary>
		/// Gets the categories.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <returns>the list of categories</returns>
		public static string GetCategories(PropertyAccessor propertyAccessor)
		{
			string prefix = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";
			return GetCategories(propertyAccessor, prefix, "Keywords");
		}

		/// <summary>
		/// Gets the categories
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="propertySchema">The property schema.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="logException">if set to <c>true</c> [log exception].</param>
		/// <returns>Category value if it exists; <see cref="string.Empty"/> otherwise</returns>
		public static string GetCategories(PropertyAccessor propertyAccessor, string propertySchema, string propertyName, bool logException = true)
		{
			string[] values = GetCustomHeaderRaw(propertyAccessor, propertySchema, propertyName, logException) as string[];
			// A multi-valued property comes back as a string array and is joined with commas. Any
			// other result is treated as no categories and gives an empty string, including the
			// empty-string default returned when the read fails.
			return values != null ? string.Join(",", values) : string.Empty;
		}

		/// <summary>
		/// Gets the custom header.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="logException">if set to <c>true</c> [log exception].</param>
		/// <returns>Custom Header property value if it exists; <see cref="string.Empty"/> otherwise</returns>
		public static string GetCustomHeader(PropertyAccessor propertyAccessor, string propertyName, bool logException = true)
		{
			string prefix = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
			return GetCustomHeader(propertyAccessor, prefix, propertyName, logException);
		}

		/// <summary>
		/// Gets the custom header.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="propertySchema">The property schema.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="logException">if set to <c>true</c> [log exception].</param>
		/// <returns>Custom Header property value if it exists; <see cref="string.Empty"/> otherwise</returns>
		public static string GetCustomHeader(PropertyAccessor propertyAccessor, string propertySchema, string propertyName, bool logException = true)
		{
			// This cast throws InvalidCastException if the stored property is not a string, for
			// example a multi-valued one. Use GetCategories for array-valued properties.
			return (string)GetCustomHeaderRaw(propertyAccessor, propertySchema, propertyName, logException);
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="filingOutlookItem">Filing Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>
		/// true, if the custom header is set successfully, false otherwise
		/// </returns>
		public static bool SetCustomHeader(FilingOutlookItem filingOutlookItem, string propertyName, string propertyValue, bool commitChanges)
		{
			FilingMailItem mailItem = filingOutlookItem as FilingMailItem;
			if (mailItem != null)
			{
				return SetCustomHeader(mailItem, propertyName, propertyValue, commitChanges);
			}

			FilingMeetingItem meetingItem = filingOutlookItem as FilingMeetingItem;
			if (meetingItem != null)
			{
				return SetCustomHeader(meetingItem, propertyName, propertyValue, commitChanges);
			}

			FilingAppointmentItem appointmentItem = filingOutlookItem as FilingAppointmentItem;
			if (appointmentItem != null)
			{
				return SetCustomHeader(appointmentItem, propertyName, propertyValue, commitChanges);
			}

			FilingReportItem reportItem = filingOutlookItem as FilingReportItem;

			// Items that are none of the four filing types fall through to false, and nothing is
			// written to them.
			return reportItem != null && SetCustomHeader(reportItem, propertyName, propertyValue, commitChanges);
		}

		/// <summary>
		/// Sets the categories.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="propertyValue">The property value.</param>
		/// <param name="commitChanges">if set to <c>true</c> [commit changes].</param>
		/// <returns>
		/// True if the custom header is set successfully, false otherwise
		/// </returns>
		public static bool SetCategories(PropertyAccessor propertyAccessor, string propertyValue, bool commitChanges)
		{
			bool isSet = false;

			string propertySchema = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";
			string propertyName = "Keywords";

			string propertyFullName = propertySchema + propertyName;

			// The merge reads the existing categories before the write. The item therefore ends up
			// with the union of its old categories and the new ones, and categories cannot be
			// removed through this path.
			string[] mergedCategories = MergeCategories(propertyAccessor, propertyValue);
			try
			{
				// Categories are stored as a string array under the Keywords name, not as one
				// comma-joined string. GetCategories joins them back with commas when reading.
				propertyAccessor.SetProperty(propertyFullName, mergedCategories);
				isSet = true;
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(addin.WARNING_UNABLE_TO_SET_PROPERTY + propertyFullName, comException, Diagnostics.ReportLevelType.Debug);
			}

			return isSet;
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor to access the custom header</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <returns>True if the custom header is set successfully, false otherwise</returns>
		public static bool SetCustomHeader(PropertyAccessor propertyAccessor, string propertyName, string propertyValue)
		{
			bool isSet = false;

			string propertySchema = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

			try
			{
				propertyAccessor.SetProperty(propertySchema + propertyName, propertyValue);
				isSet = true;
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_SET_PROPERTY + propertySchema + propertyName,
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return isSet;
		}

		/// <summary>
		/// Removes the custom header for the item.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor to access the custom header</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <returns>True if the header was successfully removed; False otherwise</returns>
		public static bool RemoveCustomHeader(PropertyAccessor propertyAccessor, string propertyName)
		{
			bool isRemoved = false;

			string propertySchema = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

			try
			{
				propertyAccessor.DeleteProperty(propertySchema + propertyName);
				isRemoved = true;
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					"Unable to delete property" + propertySchema + propertyName,
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return isRemoved;
		}

		/// <summary>
		/// Determines whether the specified items have attachment(s)
		/// </summary>
		/// <typeparam name="T">The generic type</typeparam>
		/// <param name="items">The given mail items</param>
		/// <returns>True if the mail items have attachment(s); false otherwise</returns>
		public static bool HasAttachment<T>(ObservableCollection<T> items)
			where T : FilingOutlookItem
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			// The search stops at the first item with a real attachment. An empty collection
			// returns false.
			foreach (T item in items)
			{
				if (HasAttachment(item))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines whether the specified item has attachment(s)
		/// </summary>
		/// <param name="item">The given mail item</param>
		/// <returns>True if the mail items have attachment(s); false otherwise</returns>
		public static bool HasAttachment(FilingOutlookItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			Attachments attachments = item.GetAttachments();
			if (attachments != null)
			{
				try
				{
					foreach (Attachment attachment in attachments)
					{
						try
						{
							// One attachment that is not embedded, inline or hidden is enough to
							// return true. The finally blocks still release the attachment and the
							// collection on this early return.
							if (!IsEmbeddedAttachment(attachment))
							{
								return true;
							}
						}
						finally
						{
							if (Marshal.IsComObject(attachment)) Marshal.ReleaseComObject(attachment);
						}
					}
				}
				finally
				{
					if (Marshal.IsComObject(attachments)) Marshal.ReleaseComObject(attachments);
				}
			}

			return false;
		}

		/// <summary>
		/// Determines ifthe given attachment is an embedded attachment
		/// </summary>
		/// <param name="attachment">The given attachment</param>
		/// <returns>True if the given attachment is an embedded attachment; false otherwise</returns>
		public static bool IsEmbeddedAttachment(Attachment attachment)
		{
			bool isEmbeddedAttachment = false;

			// The hidden flag is checked first. If it is set, the attachment is treated as
			// embedded and the type checks below are skipped.
			isEmbeddedAttachment = IsHiddenAttachment(attachment);

			if (!isEmbeddedAttachment)
			{
				// OLE objects always count as embedded, and embedded items, such as attached
				// messages, never do. For these two types the checks below do not run.
				if (attachment.Type == OlAttachmentType.olOLE)
				{
					return true;
				}
				else if (attachment.Type == OlAttachmentType.olEmbeddeditem)
				{
					return false;
				}
			}

			if (!isEmbeddedAttachment)
			{
				string shortFileName = GetAttachmentShortFileName(attachment);
				string contentId = GetAttachmentContentId(attachment);

				// With no short file name, any content id makes the attachment embedded. With a
				// name, the content id must also contain that name.
				if (string.IsNullOrWhiteSpace(shortFileName))
				{
					// To display message items as attachments
					isEmbeddedAttachment = !string.IsNullOrWhiteSpace(contentId);
				}
				else
				{
					// To check if the content id contains the extension hence invalid shortFileName
					isEmbeddedAttachment = !string.IsNullOrWhiteSpace(contentId) && contentId.Contains(shortFileName);
				}
			}

			// Last check: any content location also marks the attachment as embedded.
			if (!isEmbeddedAttachment)
			{
				isEmbeddedAttachment = !string.IsNullOrWhiteSpace(GetAttachmentContentLocation(attachment));
			}

			return isEmbeddedAttachment;
		}

		/// <summary>
		/// Gets the entry id of the store holding the item.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <returns>
		/// The store entry id; <see cref="string.Empty"/> otherwise.
		/// </returns>
		public static string GetStoreEntryId(PropertyAccessor propertyAccessor)
		{
			string storeEntryID = string.Empty;
			string storeEntryIDTag = "http://schemas.microsoft.com/mapi/proptag/0x0FFB0102";

			try
			{
				storeEntryID = propertyAccessor.BinaryToString(propertyAccessor.GetProperty(storeEntryIDTag));
			}
			catch (COMException comException)
			{
				// A missing store entry id is the expected case and is not logged. The method then
				// returns an empty string.
				const int PR_STOREENTRYID_PROPERTY_NOT_FOUND = unchecked((int)0x8004010f);
				if (comException.ErrorCode != PR_STOREENTRYID_PROPERTY_NOT_FOUND)
				{
					ManagedAddInLogger.Instance.Log(
						addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_STORE_ENTRYID",
						comException,
						Diagnostics.ReportLevelType.Debug);
				}
			}

			return storeEntryID;
		}

		/// <summary>
		/// Gets the SMTP address of the given recipient
		/// </summary>
		/// <param name="recepient">The message recipient</param>
		/// <returns>The SMTP address; <see cref="string.Empty"/> otherwise</returns>
		public static string GetSmtpRecipientAddress(Recipient recepient)
		{
			string smtpAddress = string.Empty;
			try
			{
				AddressEntry addressEntry = recepient.AddressEntry;
				// Only Exchange user entries are resolved through ExchangeUser. Every other entry
				// type, and a null entry, reads the SMTP property directly.
				if (addressEntry != null
					&& (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
						|| addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry))
				{
					ExchangeUser exchangeUser = addressEntry.GetExchangeUser();
					if (exchangeUser != null)
					{
						try
						{
							smtpAddress = exchangeUser.PrimarySmtpAddress;
						}
						finally
						{
							if (Marshal.IsComObject(exchangeUser)) Marshal.ReleaseComObject(exchangeUser);
						}
					}
				}
				else
				{
					smtpAddress = GetSMTPAddress(recepient);
				}
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					"Unable to get smtp address",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}

			return smtpAddress;
		}

		/// <summary>
		/// Determines whether the provided custom property name exists on the propertyAccessor for MailItem/Appointment
		/// </summary>
		/// <param name="propertyAccessor">The property accessor from which can be accessed as a set of properties of the object</param>
		/// <param name="propertySchema">The schema type of custom property</param>
		/// <param name="propertyName">Name of the property to check for existence</param>
		/// <param name="logException">Indicates whether to log an exception or be silent on failure to access the property</param>
		/// <returns>Indicates if the given custom property name exists or not</returns>
		private static bool DoesCustomPropertyExist(PropertyAccessor propertyAccessor, string propertySchema, string propertyName, bool logException = true)
		{
			bool propertyExists = false;
			try
			{
				// Existence means GetProperty returned a non-null value. A not-found error is
				// logged as a warning only when logging is enabled.
				if (propertyAccessor.GetProperty(propertySchema + propertyName) != null)
				{
					propertyExists = true;
				}
			}
			catch (COMException comException)
			{
				const int PR_NOT_FOUND = unchecked((int)0x8004010f);
				if (logException)
				{
					if (comException.ErrorCode == PR_NOT_FOUND)
					{
						ManagedAddInLogger.Instance.Log(
							"Property is not available!", propertySchema + propertyName, Diagnostics.ReportLevelType.Warning);
					}
					else
					{
						ManagedAddInLogger.Instance.Log(
							addin.WARNING_UNABLE_TO_GET_PROPERTY + propertySchema + propertyName, comException, Diagnostics.ReportLevelType.Debug);
					}
				}
			}

			return propertyExists;
		}

		/// <summary>
		/// Gets the custom header without any extra processing
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="propertySchema">The property schema.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="logException">if set to <c>true</c> [log exception].</param>
		/// <returns>Custom Header property value if it exists; <see cref="string.Empty"/> otherwise</returns>
		private static object GetCustomHeaderRaw(PropertyAccessor propertyAccessor, string propertySchema, string propertyName, bool logException)
		{
			// The value starts as an empty string, so a read that fails or finds no property
			// returns an empty string rather than null. Callers that cast the result rely on this.
			object propertyValue = string.Empty;

			try
			{
				propertyValue = propertyAccessor.GetProperty(propertySchema + propertyName);
			}
			catch (COMException comException)
			{
				const int PR_NOT_FOUND = unchecked((int)0x8004010f);
				if (logException)
				{
					if (comException.ErrorCode == PR_NOT_FOUND)
					{
						ManagedAddInLogger.Instance.Log(
							"Custom property is not available!", propertySchema + propertyName, Diagnostics.ReportLevelType.Warning);
					}
					else
					{
						ManagedAddInLogger.Instance.Log(
							addin.WARNING_UNABLE_TO_GET_PROPERTY + propertySchema + propertyName, comException, Diagnostics.ReportLevelType.Debug);
					}
				}
			}

			return propertyValue;
		}

		/// <summary>
		/// Returns the SMTP address of the given receipient
		/// </summary>
		/// <param name="receipient">The message receipient</param>
		/// <returns>The SMTP address</returns>
		private static string GetSMTPAddress(Recipient receipient)
		{
			string receivedByEmailAddress = string.Empty;
			string propertytag = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
			PropertyAccessor receiptPropertyAccessor = null;
			try
			{
				receiptPropertyAccessor = receipient.PropertyAccessor;

				// Retrieve the SMPT address
				receivedByEmailAddress = receiptPropertyAccessor.GetProperty(propertytag).ToString();
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
						addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_SMTP_ADDRESS",
						comException,
						Diagnostics.ReportLevelType.Warning);
			}
			finally
			{
				if (receiptPropertyAccessor != null)
				{
					if (Marshal.IsComObject(receiptPropertyAccessor)) Marshal.ReleaseComObject(receiptPropertyAccessor);
				}
			}

			if (string.IsNullOrWhiteSpace(receivedByEmailAddress))
			{
				receivedByEmailAddress = receipient.Name;
			}

			return receivedByEmailAddress;
		}

		/// <summary>
		/// Gets the attachment content id.
		/// </summary>
		/// <param name="attachment">The attachment.</param>
		/// <returns>the attachment content id</returns>
		private static string GetAttachmentContentId(Attachment attachment)
		{
			string attachmentContentId = string.Empty;
			string tag = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
			PropertyAccessor propertyAccessor = null;
			try
			{
				propertyAccessor = attachment.PropertyAccessor;
				attachmentContentId = propertyAccessor.GetProperty(tag);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_ATTACH_CONTENT_ID",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}
			finally
			{
				if (propertyAccessor != null)
				{
					if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
				}
			}

			return attachmentContentId;
		}

		/// <summary>
		/// Gets the attachment content location.
		/// </summary>
		/// <param name="attachment">The attachment.</param>
		/// <returns>The attachment content location</returns>
		private static string GetAttachmentContentLocation(Attachment attachment)
		{
			string attachmentContentLocation = string.Empty;
			string tag = "http://schemas.microsoft.com/mapi/proptag/0x3713001F";
			PropertyAccessor propertyAccessor = null;
			try
			{
				propertyAccessor = attachment.PropertyAccessor;
				attachmentContentLocation = propertyAccessor.GetProperty(tag);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_ATTACH_CONTENT_LOCATION",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}
			finally
			{
				if (propertyAccessor != null)
				{
					if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
				}
			}

			return attachmentContentLocation;
		}

		/// <summary>
		/// Gets the name of the attachment short file.
		/// </summary>
		/// <param name="attachment">The Outlook attachment</param>
		/// <returns>the attachment short file name</returns>
		private static string GetAttachmentShortFileName(Attachment attachment)
		{
			string attachmentShortFileName = string.Empty;
			string tag = "http://schemas.microsoft.com/mapi/proptag/0x3704001F";
			PropertyAccessor propertyAccessor = null;
			try
			{
				propertyAccessor = attachment.PropertyAccessor;
				attachmentShortFileName = propertyAccessor.GetProperty(tag);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_ATTACH_FILENAME",
					comException,
					Diagnostics.ReportLevelType.Debug);
			}
			finally
			{
				if (propertyAccessor != null)
				{
					if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
				}
			}

			return attachmentShortFileName;
		}

		/// <summary>
		/// Determines whether the given attachment is an hidden attachment
		/// </summary>
		/// <param name="attachment">The attachment</param>
		/// <returns>True if the given attachment is a hidden attachment; false otherwise</returns>
		private static bool IsHiddenAttachment(Attachment attachment)
		{
			bool attachmentHidden = false;
			string tag = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
			PropertyAccessor propertyAccessor = null;
			try
			{
				propertyAccessor = attachment.PropertyAccessor;
				// The property value is assigned straight to a bool. A property that is missing
				// gives false; this error code is expected and is not logged.
				attachmentHidden = propertyAccessor.GetProperty(tag);
			}
			catch (COMException comException)
			{
				const int PR_ATTACHMENT_HIDDEN_PROPERTY_NOT_FOUND = unchecked((int)0x8004010f);
				if (comException.ErrorCode != PR_ATTACHMENT_HIDDEN_PROPERTY_NOT_FOUND)
				{
					ManagedAddInLogger.Instance.Log(
						addin.WARNING_UNABLE_TO_GET_PROPERTY + "PR_ATTACHMENT_HIDDEN",
						comException,
						Diagnostics.ReportLevelType.Debug);
				}
			}
			finally
			{
				if (propertyAccessor != null)
				{
					if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
				}
			}

			return attachmentHidden;
		}

		/// <summary>
		/// Updates a comment property for the mail item
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="comment">The comment to be updated</param>
		private static void SetComment(PropertyAccessor propertyAccessor, string comment)
		{
			string commentTag = "http://schemas.microsoft.com/mapi/proptag/0x3004001F";
			try
			{
				propertyAccessor.SetProperty(commentTag, comment);
			}
			catch (COMException comException)
			{
				ManagedAddInLogger.Instance.Log(
					addin.WARNING_UNABLE_TO_SET_PROPERTY + "PR_COMMENT",
					comException,
					Diagnostics.ReportLevelType.Debug);
				// The error is rethrown after logging, so the public SetComment overloads never
				// reach Save when the write fails. Their finally blocks still release the
				// accessor.
				throw;
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="filingItem">Filing Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>True if the custom header is set successfully, false otherwise</returns>
		private static bool SetCustomHeader(FilingMailItem filingItem, string propertyName, string propertyValue, bool commitChanges)
		{
			MailItem mailItem = filingItem.GetItem();
			try
			{
				return SetCustomHeader(mailItem, propertyName, propertyValue, commitChanges);
			}
			finally
			{
				// The COM object returned by GetItem is released here, after the nested call has
				// saved or failed. Callers must not keep it.
				if (Marshal.IsComObject(mailItem)) Marshal.ReleaseComObject(mailItem);
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="item">The Mail Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>True if the custom header is set successfully, false otherwise</returns>
		private static bool SetCustomHeader(MailItem item, string propertyName, string propertyValue, bool commitChanges)
		{
			PropertyAccessor propertyAccessor = item.PropertyAccessor;
			try
			{
				bool result = SetCustomHeader(propertyAccessor, propertyName, propertyValue);
				// The non-short-circuit "&" still gives the right answer here, since both operands
				// are plain bools. Save runs only when the write worked and a commit was asked
				// for.
				if (result & commitChanges)
				{
					item.Save();
				}

				return result;
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="filingItem">Filing Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>True if the custom header is set successfully, false otherwise</returns>
		private static bool SetCustomHeader(FilingReportItem filingItem, string propertyName, string propertyValue, bool commitChanges)
		{
			ReportItem reportItem = filingItem.GetItem();
			try
			{
				return SetCustomHeader(reportItem, propertyName, propertyValue, commitChanges);
			}
			finally
			{
				if (Marshal.IsComObject(reportItem)) Marshal.ReleaseComObject(reportItem);
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="item">The Report Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>True if the custom header is set successfully, false otherwise</returns>
		private static bool SetCustomHeader(ReportItem item, string propertyName, string propertyValue, bool commitChanges)
		{
			PropertyAccessor propertyAccessor = item.PropertyAccessor;
			try
			{
				bool result = SetCustomHeader(propertyAccessor, propertyName, propertyValue);
				if (result & commitChanges)
				{
					item.Save();
				}

				return result;
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="filingItem">Filing Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>
		/// True if the custom header is set successfully, false otherwise
		/// </returns>
		private static bool SetCustomHeader(FilingMeetingItem filingItem, string propertyName, string propertyValue, bool commitChanges)
		{
			MeetingItem meetingItem = filingItem.GetItem();
			try
			{
				return SetCustomHeader(meetingItem, propertyName, propertyValue, commitChanges);
			}
			finally
			{
				if (Marshal.IsComObject(meetingItem)) Marshal.ReleaseComObject(meetingItem);
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="item">The Meeting Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>
		/// True if the custom header is set successfully, false otherwise
		/// </returns>
		private static bool SetCustomHeader(MeetingItem item, string propertyName, string propertyValue, bool commitChanges)
		{
			PropertyAccessor propertyAccessor = item.PropertyAccessor;
			try
			{
				bool result = SetCustomHeader(propertyAccessor, propertyName, propertyValue);
				if (result & commitChanges)
				{
					item.Save();
				}

				return result;
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="filingItem">Filing Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>
		/// True if the custom header is set successfully, false otherwise
		/// </returns>
		private static bool SetCustomHeader(FilingAppointmentItem filingItem, string propertyName, string propertyValue, bool commitChanges)
		{
			AppointmentItem appointment = filingItem.GetItem();
			try
			{
				return SetCustomHeader(appointment, propertyName, propertyValue, commitChanges);
			}
			finally
			{
				if (Marshal.IsComObject(appointment)) Marshal.ReleaseComObject(appointment);
			}
		}

		/// <summary>
		/// Sets the custom header for the item.
		/// </summary>
		/// <param name="item">The Appointment Item</param>
		/// <param name="propertyName">Custom Header name</param>
		/// <param name="propertyValue">Custom Header value</param>
		/// <param name="commitChanges">
		/// if set to <c>true</c>, commit the changes, otherwise the changes are only cached in the memory
		/// and might get lost when the item is disposed without saving
		/// </param>
		/// <returns>
		/// True if the custom header is set successfully, false otherwise
		/// </returns>
		private static bool SetCustomHeader(AppointmentItem item, string propertyName, string propertyValue, bool commitChanges)
		{
			PropertyAccessor propertyAccessor = item.PropertyAccessor;
			try
			{
				bool result = SetCustomHeader(propertyAccessor, propertyName, propertyValue);
				if (result & commitChanges)
				{
					item.Save();
				}

				return result;
			}
			finally
			{
				if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
			}
		}

		/// <summary>
		/// Merges the categories.
		/// </summary>
		/// <param name="propertyAccessor">The property accessor.</param>
		/// <param name="selectedCategoryTagsAsText">The selected category tags as text, comma delimited.</param>
		/// <returns>the merge of existing and selected categories</returns>
		private static string[] MergeCategories(PropertyAccessor propertyAccessor, string selectedCategoryTagsAsText)
		{
			// This reads the current Keywords value first, so categories already on the item are
			// kept and the new ones are appended rather than replacing them.
			string existingCategoryTagsAsText = GetCategories(propertyAccessor);
			string mergedValue = MergeCategories(selectedCategoryTagsAsText, existingCategoryTagsAsText);
			// RemoveEmptyEntries drops the empty pieces left by a leading comma or by doubled
			// commas, so no blank category is written back to the item.
			string[] updatedCategoryTags = mergedValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			return updatedCategoryTags;
		}

		/// <summary>
		/// Merges the categories.
		/// </summary>
		/// <param name="selectedCategoryTagsAsText">The selected category tags as text, comma delimited.</param>
		/// <param name="existingCategoryTagsAsText">The existing category tags as text, comma delimited.</param>
		/// <returns>the merged categories, comma delimited</returns>
		private static string MergeCategories(string selectedCategoryTagsAsText, string existingCategoryTagsAsText)
		{
			// The result keeps the existing text first and appends each new tag after a comma.
			// When the existing text is empty, the result starts with a comma, as in ",Green". The
			// split that follows removes the empty entry this produces.
			string mergedText = existingCategoryTagsAsText;

			string[] tags = selectedCategoryTagsAsText.Split(",".ToCharArray());
			List<string> existingTags = new List<string>(existingCategoryTagsAsText.Split(",".ToCharArray()));

			foreach (string tag in tags)
			{
				// Matching is case-insensitive, so "Red" is not appended when "red" already
				// exists. Example: existing "Red,Blue" plus selected "blue,Green" gives
				// "Red,Blue,Green". An appended tag joins the existing ones, so a tag repeated in
				// the selected text is appended once.
				if (!existingTags.Exists(existing => string.Equals(existing, tag, StringComparison.OrdinalIgnoreCase)))
				{
					mergedText = mergedText + "," + tag;
					existingTags.Add(tag);
				}
			}

			return mergedText;
		}
	}
}
