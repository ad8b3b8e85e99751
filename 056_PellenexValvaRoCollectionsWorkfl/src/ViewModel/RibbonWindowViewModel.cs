/*
 * View model for the ribbon. It links the collections panel and the edit panel and passes save,
 * save-all and exit out as events for the host to handle. Filters comes from Filters.Build, and
 * SelectedFilter starts on entry 0 ("All"). The Apply methods choose entries by index: 2 for
 * Missing, 3 for Incomplete, 0 for All and 4 for Duplicate. BuildEditor must run before the
 * filter-changed command fires, because FilterChanged calls into the editor field, which is unset
 * until then. Several command properties are plain settable slots that the host fills.
 */
using System.Windows.Controls.Ribbon;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class RibbonWindowViewModel : BindableObject
    {
        private Editor editor;
        private int selectedindex;
        private RibbonTab selectedItem;
        private Filter selectedFilter;
        private ICommand showSelectedCommand;
        private ICommand addToDatabaseCommand;
        private ICommand showCollectionsCommand;
        private ICommand editorUsageChangedCommand;

        public RibbonWindowViewModel(CollectionsPanelViewModel collectionsManager, EditPanelViewModel editPanel)
        {
            CollectionsManager = collectionsManager;
            EditPanel = editPanel;
            Filters = global::Pellenex.ValvaRo.Collections.Workflow.ViewModel.Filters.Build();
            // The cast relies on Filters.Build using an ObservableCollection<Filter> as its
            // source. Index 0 is "All".
            SelectedFilter = ((ObservableCollection<Filter>)Filters.Source)[0];
        }

        public event EventHandler OnExit;
        public event EventHandler<ItemEventArgs<object>> EditorSave;
        public event EventHandler EditorSaveAll;

        public ICommand SaveCommand
        {
            get
            {
                // The success entry is logged after the handlers return, so a handler that throws
                // skips it.
                return new RelayCommand<object>((e) =>
                {
                    CollectionLogger.Instance.Log("Saving Editor", string.Empty);
                    if (EditorSave != null)
                    {
                        EditorSave.Invoke(this, new ItemEventArgs<object>(EditPanel.SelectedItem));
                    }

                    CollectionLogger.Instance.Log("Saving Editor Successfull", string.Empty);

                },
                 (e) => (CollectionsManager.SaveRequired() || EditPanel.SaveRequired()));
            }
        }

        public ICommand SaveAllCommand
        {
            get
            {
                return new RelayCommand<object>((e) =>
                {
                    CollectionLogger.Instance.Log("Editor SaveAll", string.Empty);

                    RaiseEvent(EditorSaveAll);

                    CollectionLogger.Instance.Log("Editor SaveAll successfull", string.Empty);

                });
            }
        }

        public ICommand ExitCommand
        {
            get
            {
                return new RelayCommand<object>((e) =>
                {
                    RaiseEvent(OnExit);
                });
            }
        }

        public ICommand SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<SelectionChangedEventArgs>((parameter) =>
                {
                    // Precondition: the change adds at least one item, and its first item is a
                    // RibbonTab.
                    SelectedItem = (RibbonTab)parameter.AddedItems[0];
                });
            }
        }

        public RibbonTab SelectedItem
        {
            get { return selectedItem; }

            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public CollectionsPanelViewModel CollectionsManager { get; private set; }

        public EditPanelViewModel EditPanel { get; private set; }

        public ICommand EditorShowSelectedCommand
        {
            get { return showSelectedCommand; }

            set
            {
                showSelectedCommand = value;
                // The name raised here matches the property name, so bindings to
                // EditorShowSelectedCommand are told of the change.
                RaisePropertyChanged("EditorShowSelectedCommand");
            }
        }

        public ICommand AddToDatabaseCommand
        {
            get { return addToDatabaseCommand; }

            set
            {
                addToDatabaseCommand = value;
                RaisePropertyChanged("AddToDataBaseCommand");
            }
        }

        public ICommand ShowCollectionsCommand
        {
            get { return showCollectionsCommand; }

            set
            {
                showCollectionsCommand = value;
                RaisePropertyChanged("ShowCollectionsCommand");
            }
        }

        public ICommand EditorUsageChangedCommand
        {
            get { return editorUsageChangedCommand; }

            set
            {
                editorUsageChangedCommand = value;
                RaisePropertyChanged("EditorUsageChangedCommand");
            }
        }

        public ICommand EditorFilterChangedCommand
        {
            get
            {
                // A new command is built on each read, and every one routes to FilterChanged.
                return new RelayCommand<RoutedPropertyChangedEventArgs<object>>(FilterChanged);
            }
        }

        public int SelectedIndex
        {
            get { return selectedindex; }

            set
            {
                selectedindex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public CollectionViewSource Filters { get; private set; }

        public Filter SelectedFilter
        {
            get { return selectedFilter; }

            set
            {
                selectedFilter = value;
                RaisePropertyChanged("SelectedFilter");
            }
        }

        public ICommand FindAndReplace
        {
            get
            {
                // The parameter is converted to the tab index to show. The first open
                // FindAndReplace window is reused and activated. Otherwise a new one is created,
                // owned by the main window and shown modeless with a view model sharing the edit
                // and collections panels.
                return new RelayCommand<object>((paramater) =>
                {
                    bool found = false;
                    int index = Convert.ToInt32(paramater);
                    foreach (Window windows in Application.Current.Windows)
                    {
                        if (windows is FindAndReplace)
                        {
                            found = true;
                            (windows.DataContext as FindAndReplaceViewModel).SelectedTabIndex = index;
                            windows.Activate();
                            break;
                        }
                    }

                    if (!found)
                    {
                        Window owningWindow = Application.Current.MainWindow;
                        Window window = new FindAndReplace();
                        window.Owner = owningWindow;
                        FindAndReplaceViewModel viewModel = new FindAndReplaceViewModel(EditPanel, window, CollectionsManager);
                        viewModel.SelectedTabIndex= index;
                        window.DataContext = viewModel;
                        window.Show();
                    }

                });
            }
        }

        internal void BuildEditor(Editor item)
        {
            // The ribbon takes the editor's show-selected command and current filter, so its
            // controls reflect that editor's state.
            editor = item;
            EditorShowSelectedCommand = editor.ShowSelectedCommand;
            SelectedIndex = 1;
            SelectedFilter = editor.SelectedFilter;
        }

        internal void ApplyMissingFilter()
        {
            // Index 2 is "Missing" in the order Filters.Build creates.
            SelectedFilter = ((ObservableCollection<Filter>)Filters.Source)[2];
        }

        internal void ApplyIncompeleteFilter()
        {
            SelectedFilter = ((ObservableCollection<Filter>)Filters.Source)[3];
        }

        internal void ApplyAllFilter()
        {
            SelectedFilter = ((ObservableCollection<Filter>)Filters.Source)[0];
        }

        internal void ApplyDuplicateFilter()
        {
            SelectedFilter = ((ObservableCollection<Filter>)Filters.Source)[4];
        }

        private void FilterChanged(RoutedPropertyChangedEventArgs<object> eve)
        {
            // A NewValue that is not a Filter reaches the editor as null.
            editor.FilterChanged(eve.NewValue as Filter);
        }

        private void RaiseEvent(EventHandler handler)
        {
            // With no subscribers the command does nothing.
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
