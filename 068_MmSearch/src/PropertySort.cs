/*
 * Sorts items by the value of a named public property, read by reflection, ascending or descending
 * according to the given SortOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MmSearch
{
    internal class PropertySort<T>
    {
        private readonly string propertyName;
        private readonly SortOrder order;

        public PropertySort(string propertyName, SortOrder order)
        {
            // Whitespace-only names are rejected too, with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            this.propertyName = propertyName;
            this.order = order;
        }

        public IEnumerable<T> Sort(IEnumerable<T> sourceItems)
        {
            if (sourceItems == null)
            {
                throw new ArgumentNullException("sourceItems");
            }

            // The property is looked up on each item's runtime type, so items of different
            // subtypes work as long as each has it; an item lacking the property fails at
            // GetValue.
            var sourceProperties = sourceItems.Select(sourceItem => new {sourceItem, type = sourceItem.GetType()}) // Add type
                                              .Select(e => new { e, property = e.type.GetProperty(propertyName) }) // Add property
                                              .Select(e => new { e, value = e.property.GetValue(e.e.sourceItem, null) }) // Add property value
                                              .Select(e => new { e.e, item = new Tuple<T, object>(e.e.e.sourceItem, e.value) }) // Create combined tuple
                                              .Select(e => e.item); // Get that tuple into an enumeration
            
            // Values are compared as objects by the default comparer, so they must be mutually
            // comparable; any order other than Ascending, None included, sorts descending.
            if (this.order == SortOrder.Ascending)
            {
                // The result is lazy: reflection and sorting run when it is enumerated, and again
                // on each enumeration.
                return sourceProperties.OrderBy(sourceProperty => sourceProperty.Item2)  // Sort by the value
                                       .Select(sourceProperty => sourceProperty.Item1); // Get the source items back
            }
            else
            {
                return
                    sourceProperties.OrderByDescending(sourceProperty => sourceProperty.Item2)  // Sort by the value
                                    .Select(sourceProperty => sourceProperty.Item1); // Get the source items back
            }
        }
    }
}
