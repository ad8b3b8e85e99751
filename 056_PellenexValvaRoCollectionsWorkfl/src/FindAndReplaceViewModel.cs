using System.Collections.ObjectModel;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// FindAndReplace View model
    /// </summary>
    public class FindAndReplaceViewModel : BindableObject
    {
        /// <summary>
        /// Index into TabViewModels, where 0 is the find tab and 1 is the replace tab, matching
        /// their order of creation.
        /// </summary>
        private int selectedTabIndex;

        private ObservableCollection<FindAndReplaceTabViewModel> tabViewModels;

        private FindAndReplaceTabModel model;

        private RedoUndo redoundo;
        /// <summary>
        /// Initializes a new instance of the <see cref="FindAndReplaceViewModel" /> class.
        /// </summary>
        /// <param name="editpanel">editpanel parameter</param>
        /// <param name="window">window parameter</param>
        public FindAndReplaceViewModel(EditPanelViewModel editpanel, System.Windows.Window window, CollectionsPanelViewModel collectionsPanel)
        {
            // Both tabs share one model, so find and replace act on the same editor and collection
            // state.
            this.model = new FindAndReplaceTabModel(editpanel, window, collectionsPanel);
            this.tabViewModels = new ObservableCollection<FindAndReplaceTabViewModel>();
            this.tabViewModels.Add(new FindAndReplaceTabViewModel(0, this.model));
            this.tabViewModels.Add(new FindAndReplaceTabViewModel(1, this.model));
            this.redoundo = new RedoUndo();
        }

        public RedoUndo RedoUndo
        {
            get { return this.redoundo; }
        }

        /// <summary>
        /// Gets or sets the selected tab index
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }

            set
            {
                this.selectedTabIndex = value;
                // With only two tabs, the other tab is the reverse of the selected one; an index
                // above 1 would throw below.
                int reverseIndex = value == 0 ? 1 : 0;
                ////Pass the selected tabindex and reverse tabindex found text to currentselectedtabindex.
                this.TabViewModels[value].FindText = this.TabViewModels[reverseIndex].FindText;

                ////Pass the selected tabindex and reverse tabindex match case option to currentselectedtabindex.
                this.TabViewModels[value].Matchcase = this.TabViewModels[reverseIndex].Matchcase;

                ////Pass the selected tabindex and reverse tabindex found options to currentselectedtabindex.
                this.TabViewModels[value].CurrentOption = this.TabViewModels[reverseIndex].CurrentOption;
                this.RaisePropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// Gets the TabViewModels.
        /// </summary>
        public ObservableCollection<FindAndReplaceTabViewModel> TabViewModels
        {
            get
            {
                return this.tabViewModels;
            }
        }

    }
}
