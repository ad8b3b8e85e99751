using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pellenex.ValvaRo.ConsoleUI.Model;
using Pellenex.ValvaRo.ConsoleUI.Utilities;
using Pellenex.ValvaRo.ConsoleUI.Views;

namespace Pellenex.ValvaRo.ConsoleUI.ViewModels
{
    /// <summary>
    /// The dashboard window's model: its tabs, the one selected and the filing activity shown on
    /// the first. Closing the window only hides it, and the activity stops refreshing meanwhile.
    /// </summary>
    public class ConsoleViewModel : NotifyChange
    {
        private string selectedItem;

        public ConsoleViewModel(ConsoleWindow window)
        {
            this.Tabs = Enum.GetValues(typeof(TabHeaders)).Cast<TabHeaders>()
                .Where(tab => tab != TabHeaders.None)
                .Select(tab => Enums.GetDescription(tab))
                .ToList();
            this.FilingActivity = new FilingActivityViewModel();
            this.selectedItem = Enums.GetDescription(TabHeaders.FilingActivity);
            window.Closing += this.Window_Closing;
        }

        /// <summary>
        /// The headers of the dashboard's tabs, in order.
        /// </summary>
        public IList<string> Tabs { get; private set; }

        /// <summary>
        /// The header of the tab shown; the filing activity is brought up to date as its tab is
        /// shown.
        /// </summary>
        public string SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                if (this.selectedItem != value)
                {
                    this.selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                    if (value == Enums.GetDescription(TabHeaders.FilingActivity))
                    {
                        this.UpdateFilingActivityResults();
                    }
                }
            }
        }

        public FilingActivityViewModel FilingActivity { get; private set; }

        public void UpdateFilingActivityResults()
        {
            this.FilingActivity.UpdateResults();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.FilingActivity.StopLocationsStatusRefreshTimer();
            ((ConsoleWindow)sender).Hide();
        }
    }
}
