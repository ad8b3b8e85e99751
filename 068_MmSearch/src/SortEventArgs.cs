namespace MmSearch
{
    using System;

    /// <summary>Contains arguments for sort events raised by the search form UI.</summary>
    public class SortEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the SortEventArgs class.</summary>
        /// <param name="fieldName">The name of the field to sort on.</param>
        /// <param name="reversed">A flag indicating whether the sort order is reversed or not.</param>
        public SortEventArgs(string fieldName, bool reversed)
        {
            // Both values are stored exactly as given, with no check on the field name. They stay
            // settable, so a handler can change the sort before it is applied.
            this.FieldName = fieldName;
            this.Reversed = reversed;
        }

        /// <summary>Gets or sets the name of the field to sort by.</summary>
        public string FieldName { get; set; }

        /// <summary>Gets or sets a flag indicating whether the sort order should be reversed.</summary>
        public bool Reversed { get; set; }
    }
}
