namespace Pellenex.ValvaRo.Search.Graph
{
    using Cyredor.Search;
    using QuikGraph;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Graph of who sends mail to whom. Documents are first gathered into the people and
    /// connections tables. Vertices and edges reach the graph only in Finish. Email address keys
    /// compare ignoring case.
    /// </summary>
    public class RelationshipGraph<T> : BidirectionalGraph<T, Relationship<T>> 
        where T : Person
    {
        /// <summary>The processing limit</summary>
        private readonly int processingLimit;

        /// <summary>The people container by email address</summary>
        private readonly Dictionary<string, T> people = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The connections container by email address</summary>
        private readonly Dictionary<string, Tuple<T, Dictionary<string, T>>> connections = new Dictionary<string, Tuple<T, Dictionary<string, T>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Initializes a new instance of the <see cref="RelationshipGraph{T}"/> class.</summary>
        /// <param name="processingLimit">The processing limit.</param>
        public RelationshipGraph(int processingLimit)
            : base(false, processingLimit)
        {
            // The base receives false for parallel edges and this limit as its vertex capacity.
            // The limit must be at least 1.
            if (processingLimit < 1)
            {
                throw new ArgumentOutOfRangeException("processingLimit", processingLimit, "Maximum number of documents must be greater than zero");
            }

            this.processingLimit = processingLimit;
        }

        /// <summary>Determines whether [contains connection] [the specified from].</summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns>True or False.</returns>
        public bool ContainsConnection(string from, string to)
        {
            if (string.IsNullOrWhiteSpace(from))
            {
                throw new ArgumentNullException("from");
            }

            if (string.IsNullOrWhiteSpace(to))
            {
                throw new ArgumentNullException("to");
            }

            Tuple<T, Dictionary<string, T>> representative;
            T connection;

            // True only when "to" was recorded as a recipient of a message from "from". Both
            // lookups ignore case.
            return this.connections.TryGetValue(from, out representative) && representative.Item2.TryGetValue(to, out connection);
        }

        /// <summary>Gets a person from the specified email address.</summary>
        /// <param name="emailAddress">The email address.</param>
        /// <returns>A view of the person</returns>
        public virtual T GetPerson(string emailAddress)
        {
            T person;
            // Returns null when no person has that address. An empty or whitespace address throws.
            return !this.TryGetPerson(emailAddress, out person) ? default(T) : person;
        }

        /// <summary>Determines whether contains a person from the specified email address.</summary>
        /// <param name="emailAddress">The email address.</param>
        /// <returns>True or false</returns>
        public virtual bool ContainsPerson(string emailAddress)
        {
            T person;
            return this.TryGetPerson(emailAddress, out person);
        }

        /// <summary>Tries to get a person from the specified email address.</summary>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="person">The view of the person.</param>
        /// <returns>True or false</returns>
        public virtual bool TryGetPerson(string emailAddress, out T person)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                throw new ArgumentNullException("emailAddress");
            }

            // The people table is also locked by ObtainPerson and ClearInternalData.
            lock (this.people)
            {
                return this.people.TryGetValue(emailAddress, out person);
            }
        }

        /// <summary>Loads the specified documents will call start and finish loading automatically.</summary>
        /// <param name="documents">The documents.</param>
        public virtual void LoadDocuments(IEnumerable<Metadata> documents)
        {
            if (documents == null)
            {
                throw new ArgumentNullException("documents");
            }

            // Order matters here. Start removes the old vertices, StartLoading clears the tables,
            // the documents are read, then FinishLoading runs and Finish(false) adds the edges.
            // Because of the finally blocks, an exception from a document still runs both steps,
            // and whatever was gathered is added.
            this.Start();

            try
            {
                try
                {
                    this.StartLoading();

                    foreach (var document in documents)
                    {
                        if (!this.LoadDocument(document))
                        {
                            // Stops at the first document refused by LoadDocument, that is, once
                            // the person count has reached the limit.
                            break;
                        }
                    }
                }
                finally
                {
                    this.FinishLoading();
                }
            }
            finally
            {
                this.Finish(false);
            }
        }

        /// <summary>Signals that prep is complete and that loading is about to commence.</summary>
        public virtual void Start()
        {
            this.ClearUserInterface();
        }

        /// <summary>Signals that prep is complete and that loading is about to commence.</summary>
        public virtual void StartLoading()
        {
            this.ClearInternalData();
        }

        /// <summary>Signals that prep is complete and that loading is about to commence.</summary>
        public virtual void FinishLoading()
        {
        }

        /// <summary>Signals that work has finished.</summary>
        /// <param name="cancel">Cancel loaded data.</param>
        public virtual void Finish(bool cancel)
        {
            if (cancel)
            {
                this.ClearUserInterface();
                this.ClearInternalData();
            }
            else
            {
                // Vertices enter only as ends of edges. A sender with no recipients therefore
                // never appears in the graph.
                this.AddVerticesAndEdgeRange(this.BuildEdges());
            }
        }

        /// <summary>Loads the specified document and returns false to terminate loading.</summary>
        /// <param name="document">The document.</param>
        /// <returns>A value indicating whether to continue processing documents</returns>
        public virtual bool LoadDocument(Metadata document)
        {
            // The limit is checked before each document, not per person, so it can be overshot.
            // With a limit of 10 and 9 people, a document with a new sender and five new
            // recipients leaves 15 people.
            var result = this.processingLimit > this.people.Count;
            if (result)
            {
                this.BuildConnection(document);
            }

            return result;
        }

        /// <summary>Clear user interface state.</summary>
        protected virtual void ClearUserInterface()
        {
            // ToList copies the vertices first, because removing them while enumerating Vertices
            // would change the collection under the loop.
            foreach (var vertex in this.Vertices.ToList())
            {
                this.RemoveVertex(vertex);
            }
        }

        /// <summary>Clear internal data state</summary>
        protected virtual void ClearInternalData()
        {
            lock (this.people)
            {
                this.people.Clear();
            }

            lock (this.connections)
            {
                this.connections.Clear();
            }
        }

        /// <summary>Builds the person's connection.</summary>
        /// <param name="document">The document.</param>
        protected virtual void BuildConnection(Metadata document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            lock (this.connections)
            {
                // Item1 is the name and Item2 the address. A document whose sender address is
                // empty is skipped whole, recipients included.
                var sender = Contacts.ObtainSender(document);
                var key = sender.Item2;
                if (key.Length > 0)
                {
                    var senderName = sender.Item1;
                    Tuple<T, Dictionary<string, T>> representative;
                    if (!this.connections.TryGetValue(key, out representative))
                    {
                        // The sender comes from the shared people table, so someone who both sends
                        // and receives is one object.
                        representative = new Tuple<T, Dictionary<string, T>>(this.ObtainPerson(key, senderName), new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase));
                        this.connections[key] = representative;
                    }

                    // Counted once per document, which makes it the number of messages sent.
                    // NameFontSize is derived from it.
                    ++representative.Item1.SentMessageReferences;

                    foreach (var pair in Contacts.ObtainRecipients(document))
                    {
                        var recipientKey = pair.Item2;
                        var recipientName = pair.Item1;

                        // A recipient seen again for the same sender is kept once, so each
                        // sender-recipient pair yields one edge.
                        if (!representative.Item2.ContainsKey(recipientKey))
                        {
                            representative.Item2.Add(recipientKey, this.ObtainPerson(recipientKey, recipientName));
                        }
                    }
                }
            }
        }

        /// <summary>Obtains the person with the specified email address and possibly creates one.</summary>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="name">The name of the person.</param>
        /// <returns>An instance of the person</returns>
        protected virtual T ObtainPerson(string emailAddress, string name)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                throw new ArgumentNullException("emailAddress");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            T person;
            lock (this.people)
            {
                if (!this.people.TryGetValue(emailAddress, out person))
                {
                    person = this.CreateInstance(emailAddress, name);
                    this.people.Add(emailAddress, person);
                }
                else if ((name.Length > 0) && (person.Name.Length > name.Length))
                {
                    // Keeps the shortest name seen for an address. For example, "Ann Lee" replaces
                    // "Ann Lee (Sales)".
                    person.Name = name;
                }
            }

            // Rises once for a new sender entry and once for each new sender-recipient pair the
            // person is part of.
            ++person.ConnectionReferences;
            return person;
        }

        /// <summary>Creates a new instance of the person class.</summary>
        /// <param name="emailAddress">The email address of the person to create.</param>
        /// <param name="name">The name of the person to create.</param>
        /// <returns>An instance of the person class.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Subverts threading rules")]
        protected virtual T CreateInstance(string emailAddress, string name)
        {
            // T needs a public (string, string) constructor, or Activator throws at run time.
            return (T)Activator.CreateInstance(typeof(T), new object[] { emailAddress, name });
        }

        /// <summary>Builds edges from recorded people.</summary>
        /// <returns>Enumerator of relationships</returns>
        protected virtual IEnumerable<Relationship<T>> BuildEdges()
        {
            // The iterator body runs lazily, so this lock is held while the caller enumerates. It
            // is released when enumeration ends or the enumerator is disposed.
            lock (this.connections)
            {
                foreach (var representativePair in this.connections)
                {
                    var fromVertex = representativePair.Value.Item1;
                    var recipients = representativePair.Value.Item2;

                    foreach (var pair in recipients)
                    {
                        var toVertex = pair.Value;
                        yield return new Relationship<T>(fromVertex, toVertex);
                    }
                }
            }
        }
    }
}
