/*
 * Builds the list of five named filters that the ribbon binds to. RibbonWindowViewModel picks
 * entries by position, so the order All, Selected, Missing, Incomplete, Duplicate must be kept.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public static class Filters
    {
        /// <summary>
        /// Each call returns a new view source over new Filter objects, so instances from separate
        /// calls never compare equal by reference.
        /// </summary>
        public static CollectionViewSource Build()
        {
            return new CollectionViewSource
            {
                Source = new ObservableCollection<Filter>
                {
                    new Filter { Name = "All"},
                    new Filter { Name = "Selected"},
                    new Filter { Name = "Missing"},
                    new Filter { Name = "Incomplete"},
                    new Filter { Name = "Duplicate"}
                }
            };
        }
    }

    public class Filter
    {
        public string Name { get; set; }
    }
}
