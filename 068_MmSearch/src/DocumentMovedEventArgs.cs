/*
 * Event arguments that carry a sequence of locations, and for a move also the location they were
 * moved to. Each sequence is stored as passed, so a lazy sequence is enumerated again by every
 * reader.
 */
using System;
using System.Collections.Generic;
using ValvaRo.Search;

namespace MmSearch
{
    /// <summary>Contains Arguments for Location collection moved event.</summary>
    internal class LocationCollectionEventArgs : EventArgs
    {
        private readonly IEnumerable<ValvaRo.Search.Location> locations;

        public LocationCollectionEventArgs(IEnumerable<ValvaRo.Search.Location> locations)
        {
            this.locations = locations;
        }

        /// <summary>Gets the list of moved documents.</summary>
        public IEnumerable<ValvaRo.Search.Location> Locations
        {
            get { return this.locations; }
        }
    }

    /// <summary>
    /// Adds the move target to the base class's document sequence.
    /// </summary>
    internal class DocumentsMovedEventArgs : LocationCollectionEventArgs
    {
        private readonly ValvaRo.Search.Location destination;

        public DocumentsMovedEventArgs(IEnumerable<ValvaRo.Search.Location> documents, ValvaRo.Search.Location destination)
            : base(documents)
        {
            this.destination = destination;
        }

        /// <summary>Gets the destination of the moved locations.</summary>
        public ValvaRo.Search.Location Destination
        {
            get { return this.destination; }
        }
    }
}
