/*
 * Edits an ordered list of category names that arrives and leaves as one comma-separated string,
 * for use in a modal dialog. The constructor splits the string into Items and registers two
 * handlers with the PreferenceCommunicator. Add and edit do not change Items directly: they ask
 * for a fixed-text window through the communicator, and the handlers receive the entered text
 * under keys with matching suffixes. Delete and the move commands change Items in place, and their
 * CanExecute checks keep SelectedIndex inside the list. OK joins Items back into CategoriesString
 * and sets the window's DialogResult to true. Cancel sets it to false and leaves CategoriesString
 * as it was passed in.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.Model;
using static Pellenex.ValvaRo.Preferences.Model.Communicator;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class FilingCategoriesViewModel : NotifyChange
    {
        #region Private members

        /// <summary>
        /// This is the working list the dialog shows and reorders. CategoriesString is only rebuilt
        /// from it when OK runs.
        /// </summary>
        private ObservableCollection<string> items;
        private string selectedItem;
        /// <summary>
        /// Starts at the int default 0 even when Items is empty. The Edit and Delete checks still
        /// disable those commands then, because 0 &lt; Count fails.
        /// </summary>
        private int selectedIndex;
        private string categoriesString;
        private string title;
        private string helpText;
        private string fixedTextTitle;
        /// <summary>
        /// The comma is the split separator here, the join separator in OnOk and the illegal
        /// character handed to the text window. A category therefore cannot hold a comma that would
        /// split it in two on the next load.
        /// </summary>
        private string illegalCharacters = ",";

        #endregion

        #region Constructor
        public FilingCategoriesViewModel(string categoriesString, string title, string helpText, string fixedTextTitle)
        {
            CategoriesString = categoriesString;
            Title = title;
            HelpText = helpText;
            this.fixedTextTitle = fixedTextTitle;
            items = new ObservableCollection<string>();

            if (!string.IsNullOrWhiteSpace(this.categoriesString))
            {
                // Example: " Bills, Tax,," splits into " Bills" and " Tax", with the empty entries
                // dropped. Each is trimmed, giving Bills and Tax, with Bills selected at index 0.
                string[] unParsedStrings = categoriesString.Split(illegalCharacters.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Input made only of commas, such as ",,", yields no entries, so nothing is added
                // and no selection is set.
                if (unParsedStrings.Length > 0)
                {
                    foreach (var item in unParsedStrings)
                    {
                        Items.Add(item.Trim());
                    }

                    SelectedItem = items[0];
                    SelectedIndex = 0;
                }
            }

            // Each key joins the message with a suffix, so Categories_Add replies reach
            // AddCategory and Categories_Edit replies reach EditCategory.
            PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture,"{0}_{1}", MediatorMessage.AddEnteredFixedText, "Categories_Add"), new Action<object>(this.AddCategory));
            PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.AddEnteredFixedText, "Categories_Edit"), new Action<object>(this.EditCategory));
        }
        #endregion

        #region Properties

        public ObservableCollection<string> Items
        {
            get { return items; }
        }
        #endregion

        #region Command methods

        /// <summary>
        /// Each read of a command property builds a new RelayCommand; no command instance is
        /// cached.
        /// </summary>
        public ICommand AddCommand
        {
            get { return new RelayCommand<object>(OnAdd); }
        }

        public ICommand EditCommand
        {
            get { return new RelayCommand<object>(OnEdit, d => SelectedIndex >= 0 && SelectedIndex < Items.Count); }
        }

        public ICommand DeleteCommand
        {
            // Delete is disabled when the list is empty or no item is selected.
            get { return new RelayCommand<object>(OnDelete, d => SelectedIndex >= 0 && SelectedIndex < Items.Count); }
        }

        public ICommand MoveUpCommand
        {
            // Index 0 cannot move up, and -1 (no selection) also fails this check.
            get { return new RelayCommand<object>(OnMoveUp, d => SelectedIndex > 0); }
        }

        public ICommand MoveDownCommand
        {
            // Example with three items: indexes 0 and 1 can move down, index 2 cannot, and -1 is
            // ruled out explicitly.
            get { return new RelayCommand<object>(OnMoveDown, d => (SelectedIndex != -1 && SelectedIndex < Items.Count - 1)); }
        }

        public ICommand OKCommand
        {
            get { return new RelayCommand<object>((para) => OnOk(para)); }
        }

        public ICommand CancelCommand
        {
            get { return new RelayCommand<object>((para) => OnCancel(para)); }
        }

        #endregion

        /// <summary>
        /// SelectedItem and SelectedIndex raise change notifications so bindings follow the
        /// handlers. CategoriesString, Title and HelpText raise none.
        /// </summary>
        public string SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                selectedIndex = value;
                this.OnPropertyChanged("SelectedIndex");
            }
        }

        public string CategoriesString
        {
            get
            {
                return categoriesString;
            }

            set
            {
                categoriesString = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }

        public string HelpText
        {
            get
            {
                return helpText;
            }

            set
            {
                helpText = value;
            }
        }

        private void OnAdd(object parameter)
        {
            PreferencesLogger.Instance.Log("Add button selected on filing categories window", string.Empty, Diagnostics.ReportLevelType.Debug);

            // The add request starts the text window empty. The Categories_Add suffix in both the
            // key and the caller ties the reply to AddCategory.
            PreferenceCommunicator.NotifyColleagues(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, "Categories_Add"), new FixedTextWindowCaller("Categories_Add", string.Empty, illegalCharacters, false, fixedTextTitle));
        }

        private void OnEdit(object parameter)
        {
            PreferencesLogger.Instance.Log("Edit button selected on filing categories window", string.Empty, Diagnostics.ReportLevelType.Debug);
            
            // Edit fills the text window with the current SelectedItem and passes the same comma
            // rule.
            PreferenceCommunicator.NotifyColleagues(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, "Categories_Edit"), new FixedTextWindowCaller("Categories_Edit", SelectedItem, illegalCharacters, false, fixedTextTitle));
        }

        private void OnDelete(object parameter)
        {
            PreferencesLogger.Instance.Log("Delete button selected on filing categories window", string.Empty, Diagnostics.ReportLevelType.Debug);

            // The index is read before removal because RemoveAt shifts every later item down.
            int index = SelectedIndex;

            Items.RemoveAt(index);

            // Example: removing index 2 selects index 1. Removing index 0 keeps 0, which now holds
            // the former second item.
            SelectedIndex = index == 0 ? 0 : index - 1;
        }

        private void OnMoveUp(object parameter)
        {
            PreferencesLogger.Instance.Log("UpArow selected on filing categories window", string.Empty, Diagnostics.ReportLevelType.Debug);
            
            MoveItem(-1);
             
        }

        private void OnMoveDown(object parameter)
        {
            PreferencesLogger.Instance.Log("DownArrow button selected on filing categories window", string.Empty, Diagnostics.ReportLevelType.Debug);
            
            MoveItem(1);
        }

        private void OnOk(object parameter)
        {
            PreferencesLogger.Instance.Log("OK button selected on filing categories window", string.Empty, Diagnostics.ReportLevelType.Debug);
            
            // Example: Items Bills and Tax join to "Bills,Tax" with no spaces, so a string loaded
            // as "Bills, Tax" comes back without the space.
            string tmpCategoryString = string.Join(",",Items);

            if (!string.Equals(CategoriesString, tmpCategoryString))
            {
               CategoriesString = tmpCategoryString;
            }

            // CategoriesString is updated before DialogResult is set and the window closes.
            SetDialogResult(parameter, true);
        }

        private void OnCancel(object parameter)
        {
            PreferencesLogger.Instance.Log("Cancel button selected on filing categories window", string.Empty, Diagnostics.ReportLevelType.Debug);

            SetDialogResult(parameter, false);
        }

        private void SetDialogResult(object parameter, bool result)
        {
            // Only a Window parameter gets a result. Any other parameter, including null, leaves
            // the window unchanged.
            Window win = parameter as Window;
            if (win != null)
            {
                win.DialogResult = result;
            }
        }

        private void MoveItem(int step)
        {
            int oldIndex = SelectedIndex;
            // newIndex relies on the MoveUp and MoveDown checks to stay inside Items, since
            // ObservableCollection.Move throws for an index out of range.
            int newIndex = oldIndex + step;
            Items.Move(oldIndex, newIndex);
        }

        private void AddCategory(object parameter)
        {
           // The text is trimmed and appended at the end. Duplicates are not checked, so the same
           // name can appear twice.
           var newCategory = parameter.ToString().Trim();
           Items.Add(newCategory);
           SelectedItem = newCategory;
        }

        private void EditCategory(object parameter)
        {
            var editedCategory = parameter.ToString().Trim();
            // Uses SelectedIndex at the moment the reply arrives. Example: editing row 1 removes
            // it and inserts the new text at 1, so the other rows keep their order.
            int oldIndex = SelectedIndex;

            Items.RemoveAt(oldIndex);
            Items.Insert(oldIndex, editedCategory);
            SelectedItem = editedCategory;
        }
    }
}
