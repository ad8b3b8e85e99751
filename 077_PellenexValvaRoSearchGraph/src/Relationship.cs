namespace Pellenex.ValvaRo.Search.Graph
{
    using QuikGraph;
    using System.Globalization;

    /// <summary>
    /// Directed edge from a sender to one recipient of that sender.
    /// </summary>
    public class Relationship<T> : Edge<T> 
        where T : Person
    {
        /// <summary>Initializes a new instance of the <see cref="Relationship{T}"/> class.</summary>
        /// <param name="source">The source person.</param>
        /// <param name="target">The target person.</param>
        public Relationship(T source, T target) 
            : base(source, target)
        {
        }

        /// <summary>Gets the from-to connection</summary>
        public string Connection
        {
            // A source named "Ann" and a target named "Bob" give "Ann -> Bob".
            get { return string.Format(CultureInfo.CurrentCulture, "{0} -> {1}", this.Source.Name, this.Target.Name); }
        }
    }
}
