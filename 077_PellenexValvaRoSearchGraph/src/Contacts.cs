/*
 * Pulls display-name and email-address pairs for a message's sender and recipients out of search
 * metadata fields. An empty name is filled from the address, and an empty address from the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pellenex.ValvaRo.Search.Graph
{
	public static class Contacts
	{
		public static Tuple<string, string> ObtainSender(Cyredor.Search.Metadata document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			var name = (string) document["From"];
			var address = (string) document["SenderEmailAddress"];

			return BuildContactPair(name, address);
		}

		public static IEnumerable<Tuple<string, string>> ObtainRecipients(Cyredor.Search.Metadata document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			var splitter = new char[] {' '};
			// Addresses are split on spaces but names on semicolons, and the two lists are paired
			// by position. Recipients are yielded only when both counts match; otherwise nothing
			// is yielded.
			var recipientAddresses = ((string) document["ToEmailAddresses"]).Split(splitter.ToArray(), StringSplitOptions.RemoveEmptyEntries);
			splitter = new char[] {';'};
			var recipientNames = ((string) document["To"]).Split(splitter.ToArray(), StringSplitOptions.RemoveEmptyEntries);
			if (recipientAddresses.Length == recipientNames.Length)
			{
				for (int i = 0; i < recipientAddresses.Length; i++)
				{
					var name = recipientNames[i].Trim(new char[] {'"', '\'', '\u0009' /* tab */, ' '});
					var address = recipientAddresses[i].Trim();
					yield return BuildContactPair(name, address);
				}
			}
		}

		private static Tuple<string, string> BuildContactPair(string name, string address)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}

			// For example, name "" and address "a@b" give ("a@b", "a@b"); when both are empty,
			// both items stay empty.
			var formalName = (name.Length > 0) ? name : address;
			var emailAddress = (address.Length > 0) ? address : name;
			return new Tuple<string, string>(formalName, emailAddress);
		}
	}
}
