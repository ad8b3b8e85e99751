namespace Pellenex.ValvaRo.Search.Graph
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    /// <summary>
    /// Vertex for one email address. The address is fixed and the name can change. Setters raise
    /// PropertyChanged only when the value actually differs.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class Person : INotifyPropertyChanged
    {
        /// <summary>The email address</summary>
        private readonly string emailAddress;

        /// <summary>Name of the user</summary>
        private string name;

        /// <summary>The connection reference count</summary>
        private int connectionReferences;

        /// <summary>The message reference count</summary>
        private int sentMessageReferences;

        /// <summary>Initializes a new instance of the Person class.</summary>
        /// <param name="emailAddress">The email address of the person.</param>
        /// <param name="name">The name of the person.</param>
        public Person(string emailAddress, string name)
        {
            // Both values need non-whitespace text, which is why ObtainPerson checks them before
            // creating a person.
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                throw new ArgumentNullException("emailAddress");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            this.emailAddress = emailAddress;
            this.name = name;
        }

        /// <summary>Event triggered when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets the email address of the person.</summary>
        public string EmailAddress
        {
            get { return this.emailAddress; }
        }

        /// <summary>Gets or sets the name of the person.</summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                // Ordinal string comparison, so a change in letter case alone still counts as a
                // change.
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>Gets or sets the connection reference count.</summary>
        public int ConnectionReferences
        {
            get { return this.connectionReferences; }
            set
            {
                if (this.connectionReferences != value)
                {
                    this.connectionReferences = value;
                    this.OnPropertyChanged("ConnectionReferences");
                }
            }
        }

        /// <summary>Gets or sets the sent message reference count.</summary>
        public int SentMessageReferences
        {
            get { return this.sentMessageReferences; }
            set
            {
                if (this.sentMessageReferences != value)
                {
                    this.sentMessageReferences = value;
                    this.OnPropertyChanged("SentMessageReferences");
                }
            }
        }

        /// <summary>Gets the name font size.</summary>
        public int NameFontSize
        {
            get
            {
                const int Maximum = 200;
                var messageCount = this.SentMessageReferences;
                var limit = messageCount > Maximum ? Maximum : messageCount;
                // Uses integer division. 0 messages gives 8, 25 gives 8 + 12 = 20, and 200 or more
                // gives the cap of 108.
                var fraction = limit / 2;
                return (8 + fraction);
            }
        }

        /// <summary>Gets the email address font size.</summary>
        public int EmailAddressFontSize
        {
            // Half the name size, rounded down. Name size 20 gives 10, and 8 gives 4.
            get { return this.NameFontSize / 2; }
        }

        /// <summary>Specifies the string that is returned when the System.ComponentModel.TypeConverter is used for this person</summary>
        /// <returns>The name of the person</returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>Triggers the PropertyChanged event.</summary>
        /// <param name="propertyName">The name of the changed property.</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

            // The font sizes are computed values, so their change notices are raised here whenever
            // the message count changes.
            if (propertyName == "SentMessageReferences")
            {
                this.OnPropertyChanged("NameFontSize");
                this.OnPropertyChanged("EmailAddressFontSize");
            }
        }
    }
}
