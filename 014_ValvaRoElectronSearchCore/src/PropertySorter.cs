/*
 * Orders a sequence by the value of a named public property read through reflection, in ascending
 * or descending order. It returns a lazy sequence, so reflection and comparison run only when the
 * caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ValvaRo.ElectronSearch.Core
{
    public class PropertySorter<T>
    {
        private readonly string propertyName;
        private readonly SortOrder order;

        public PropertySorter(string propertyName, SortOrder order)
        {
            if (String.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));
            this.propertyName = propertyName;
            this.order = order;
        }

        public IEnumerable<T> Sort(IEnumerable<T> sourceItems)
        {
            if (sourceItems == null)
                throw new ArgumentNullException(nameof(sourceItems));
            // The property is looked up on each item's runtime type. If that type lacks a public
            // property of exactly that name, GetProperty returns null and GetValue throws during
            // enumeration.
            var sourceProperties = sourceItems.
                Select(sourceItem => new { sourceItem, type = sourceItem.GetType() }).
                Select(a => new { a, property = a.type.GetProperty(propertyName) }).
                Select(a => new { a, value = a.property.GetValue(a.a.sourceItem) }).
                Select(a => new { a, item = new Tuple<T, object>(a.a.a.sourceItem, a.value) }).
                Select(a => a.item);
            // Values are compared as objects with the default comparer, so they must share a
            // comparable type.
            if (order == SortOrder.Ascending)
                return sourceProperties.OrderBy(sourceProperty => sourceProperty.Item2).Select(sourceProperty => sourceProperty.Item1);
            else if (order == SortOrder.Descending)
                return sourceProperties.OrderByDescending(sourceProperty => sourceProperty.Item2).Select(sourceProperty => sourceProperty.Item1);
            else
                throw new NotSupportedException();
        }
    }

}
