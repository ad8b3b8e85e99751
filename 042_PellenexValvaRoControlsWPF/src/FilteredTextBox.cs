/*
 * Lays a combo box under a text box in a Canvas and serves both as this control's own visual
 * children. Typing in the text box opens the dropdown when the list has items. Choosing an item
 * writes its content into the text box. The items are sorted by Content once the combo box has
 * loaded. Subclasses can change the copied text and the sort through the virtual methods.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;

#pragma warning disable 1591

namespace Pellenex.ValvaRo.Controls.Wpf
{
    public partial class FilteredTextBox : Canvas
    {
        VisualCollection controls;

        TextBox inputTextBox;
        ComboBox wordListComboBox;

        public FilteredTextBox()
        {
            // Parented to this panel, so the children added to it become its visual children
            // through VisualChildrenCount and GetVisualChild, not through Canvas.Children.
            controls = new VisualCollection(this);
            InitializeComponent();

            wordListComboBox = new ComboBox();

            /// The user expects the dropdown to update based on changes to the text of the textbox.
            wordListComboBox.IsSynchronizedWithCurrentItem = true;

            /// The slick behavior: Updating the text of the textbox when the user selects an item from the dropdown
            wordListComboBox.SelectionChanged += WordList_SelectionChanged;

            wordListComboBox.Loaded += WordListComboBox_Loaded;

            /// Even with this, the text won't be updated when the user uses tab to select the item.
            wordListComboBox.IsTabStop = false;

            inputTextBox = new TextBox();
            inputTextBox.TextChanged += InputBox_TextChanged;

            // The text box is added last, so as the later visual child it is drawn above the combo
            // box.
            controls.Add(wordListComboBox);
            controls.Add(inputTextBox);
        }

        public VisualCollection Controls
        {
            get
            {
                return controls;
            }
        }

        public TextBox TextBox
        {
            get
            {
                return inputTextBox;
            }
        }

        public ComboBox ComboBox
        {
            get
            {
                return wordListComboBox;
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return controls.Count;
            }
        }
        /// <summary>
        /// Both children get the full arranged rectangle, so they cover the same area.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            inputTextBox.Arrange(new Rect(arrangeSize));
            wordListComboBox.Arrange(new Rect(arrangeSize));
            return base.ArrangeOverride(arrangeSize);
        }

        protected override Visual GetVisualChild(int index)
        {
            return controls[index];
        }

        protected void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowComboBox();
        }

        protected virtual void AdjustInputBox()
        {
            // Setting Text raises TextChanged, which calls ShowComboBox again.
            inputTextBox.Text = BuildSelectedItemContent();
        }

        protected virtual string BuildSelectedItemContent()
        {
            string newContent = string.Empty;
            // Expects the items to be ComboBoxItem instances; with no selection the text becomes
            // empty.
            ComboBoxItem selectedItem = (ComboBoxItem)wordListComboBox.SelectedItem;
            if (selectedItem != null)
            {
                newContent = selectedItem.Content.ToString();
            }

            return newContent;
        }

        protected virtual void AddComboBoxSort()
        {
            // Clearing first keeps repeated Loaded events from adding the same sort key twice.
            wordListComboBox.Items.SortDescriptions.Clear();
            SortDescription description = new SortDescription("Content", ListSortDirection.Ascending);
            wordListComboBox.Items.SortDescriptions.Add(description);
        }

        protected void ShowComboBox()
        {
            // Only opens the dropdown; an already open dropdown or an empty list is left as it is.
            if (wordListComboBox.HasItems && !wordListComboBox.IsDropDownOpen)
            {
                wordListComboBox.IsDropDownOpen = true;
            }
        }

        private void WordList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AdjustInputBox();
        }

        private void WordListComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            AddComboBoxSort();
        }
    }
}
