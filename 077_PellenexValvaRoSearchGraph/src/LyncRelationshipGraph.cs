namespace Pellenex.ValvaRo.Search.Graph
{
    using Diagnostics;
    using System;

    /// <summary>
    /// Graph whose people carry Lync presence. Each person it creates has its Announce event wired
    /// to this graph, so their status reports come out through this graph's Announce.
    /// </summary>
    public class LyncRelationshipGraph<T> : RelationshipGraph<T>, IReporter 
        where T : LyncPerson
    {
        /// <summary>The Lync contacts manager</summary>
        private readonly LyncContactsManager contactsManager;

        /// <summary>Initializes a new instance of the <see cref="LyncRelationshipGraph{T}"/> class.</summary>
        /// <param name="processingLimit">The processing limit.</param>
        /// <param name="lyncContactsManager">The Lync contacts manager.</param>
        public LyncRelationshipGraph(int processingLimit, LyncContactsManager lyncContactsManager)
            : base(processingLimit)
        {
            if (lyncContactsManager == null)
            {
                throw new ArgumentNullException("lyncContactsManager");
            }

            this.contactsManager = lyncContactsManager;
        }

        /// <summary>Announces status messages.</summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>Gets the Lync contacts manager.</summary>
        protected LyncContactsManager ContactsManager
        {
            get { return this.contactsManager; }
        }

        /// <summary>Starts the loading process.</summary>
        public override void StartLoading()
        {
            base.StartLoading();
            // The base call clears the people and connections tables first, so contact loading
            // starts after the tables are empty.
            this.ContactsManager.BeginLoadingContacts();
        }

        /// <summary>Signals that prep is complete and that loading is about to commence.</summary>
        public override void FinishLoading()
        {
            base.FinishLoading();
            // The base step runs before the contacts manager is told loading has finished.
            this.ContactsManager.FinishLoadingContacts();
        }

        /// <summary>Removes the lync status from the contacts.</summary>
        public virtual void RemoveLyncContacts()
        {
            // Presence is cleared on the people still in the graph before the manager is reset.
            foreach (var person in this.Vertices)
            {
                person.Status = Microsoft.Lync.Model.ContactAvailability.None;
            }

            this.ContactsManager.Reset();
        }

        /// <summary>Clear user interface state.</summary>
        protected override void ClearUserInterface()
        {
            // Runs on every Start, after the base has removed all vertices from the graph.
            base.ClearUserInterface();
            this.ContactsManager.Reset();
        }

        /// <summary>Creates a new instance of the person class.</summary>
        /// <param name="emailAddress">The email address of the person to create.</param>
        /// <param name="name">The name of the person to create.</param>
        /// <returns>An instance of the person class.</returns>
        protected override T CreateInstance(string emailAddress, string name)
        {
            var lyncContact = this.ContactsManager.GetLyncContact(emailAddress);
            // T needs a public constructor taking (string, string, contact). Without one,
            // Activator throws MissingMethodException at run time.
            var person = (T)Activator.CreateInstance(typeof(T), new object[] { emailAddress, name, lyncContact });
            ((LyncPerson)person).Announce += this.RelayAnnounce;

            return person;
        }

        /// <summary>ConstructS a message from the specified parameters and calls <see cref="Announce"/>.</summary>
        /// <param name="message">The message to send.</param>
        private void OnAnnounce(Report message)
        {
            // The delegate is copied so that a handler removed between the check and the call
            // cannot cause a null reference.
            var handler = this.Announce;
            if (handler != null)
            {
                handler(this, new ReportEventArgs(message));
            }
        }

        /// <summary>Triggers the Announce event.</summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void RelayAnnounce(object sender, ReportEventArgs e)
        {
            this.OnAnnounce(e.Message);
        }
    }
}
