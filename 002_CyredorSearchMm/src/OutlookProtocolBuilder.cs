using System;
using System.Runtime.InteropServices;
using Cyredor.Mapi;
using Pellenex.Diagnostics;
using ValvaRo.Search;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Encapsulates the behaviours associated with MAPI.
    /// </summary>
    public class OutlookProtocolBuilder : MapiProtocolBuilder, IBuilder
    {
        /// <summary>
        ///   Initialises a new <c>OutlookProtocolBuilder</c> instance.
        /// </summary>
        /// <param name="indexData"> A reference to the index data instance for which this builder is building metadata. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="indexData"/> is <b>nullptr</b>. </exception>
        public OutlookProtocolBuilder(Index indexData) : base(indexData)
        {
        }

        /// <summary>
        ///   Indicates if the specified scanned item can be processed by this builder.
        /// </summary>
        /// <remarks>
        ///   This method always returns <b>true</b> since all items that are scanned by the <c>OutlookProtocolScanner</c> are acceptable.
        /// </remarks>
        /// <param name="item">
        ///   A <c>ScannedLocation</c> reference that describes a scanned item.
        /// </param>
        /// <returns>
        ///   <b>true</b> if the item described by <paramref name="item"/> was accepted; <b>false</b> otherwise.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Acceptable(ScannedLocation item)
        {
            const string message = "Checking acceptability";
            // Announces each item before accepting it, so every scanned path appears in the
            // progress reports.
            OnAnnounce(new Report(ReportLevelType.Info, this, message, item.Path));
            GC.KeepAlive(this);
            // Every item is accepted without checking its type or path.
            return (true);
        }

        /// <summary>
        ///   Builds the metadata of an Outlook item, opened in the session by its entry ID (the item name of its location).
        /// </summary>
        public override Metadata Build(ScannedLocation item)
        {
            EmailMetadata_Outlook email = new EmailMetadata_Outlook(IndexData, AddressBook);
            email.Construct(Session.OpenEntry(item.ItemName));
            AddScannedInformation(email, item);
            return email;
        }

        /// <summary>
        ///   Relays the <c>Announce</c> event from the scanner to its own clients, if any.
        /// </summary>
        private void RelayAnnounce(object sender, ReportEventArgs e)
        {
            raise_Announce(sender, e);
        }
    }
}
