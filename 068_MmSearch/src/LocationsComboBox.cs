using MmSearch.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.Search;
using Pellenex.UserInterface;
using ValvaRo.Common.Native;
namespace MmSearch
{
    /// <summary>
    /// Special combo box with locations list.
    /// </summary>
    internal class LocationsComboBox : System.Windows.Forms.ComboBox
    {
        /// <summary>The locations manager.</summary>
        private readonly SearchLocationManager locationsManager;

        /// <summary>The cue banner text.</summary>
        private readonly string cueBannerText;

        /// <summary>The text box.</summary>
        private readonly TextBox textBox;

        /// <summary>The clear button.</summary>
        private Button clearButton;

        /// <summary>The description width.</summary>
        private float descriptionWidth;

        /// <summary>The collection width.</summary>
        private float collectionWidth;

        /// <summary>The parent cursor.</summary>
        private Cursor parentCursor;

        /// <summary>The wired.</summary>
        private bool wired;

        /// <summary>The allow text changed.</summary>
        private bool allowTextChanged = true;

        /// <summary>The foreground color.</summary>
        private Color foregroundColor = PellenexColours.EditControlTextColour;

        /// <summary>The bold font.</summary>
        private Font boldFont;

        /// <summary>
        /// The number of visible used locations
        /// </summary>
        private int visibleUsedLocationsCount;

        /// <summary>
        /// The number of visible unused locations
        /// </summary>
        private int visibleUnusedLocationsCount;

        /// <summary>
        /// True if the object has already been disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initialize a new instance of the LocationsComboBox class.
        /// </summary>
        /// <param name="locationsManager">The locations manager.</param>
        /// <param name="textBox">The text box.</param>
        /// <param name="cueBannerText">The cue banner text.</param>
        public LocationsComboBox(SearchLocationManager locationsManager, TextBox textBox, string cueBannerText)
        {
            this.locationsManager = locationsManager;
            this.cueBannerText = cueBannerText;
            this.textBox = textBox;

            using (Graphics g = CreateGraphics())
            {
                // The item height is 30 pixels at 96 DPI and scales with the screen; at 144 DPI it
                // is 45 pixels.
                ItemHeight = (int)((g.DpiX * 30) / 96.0f);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the System.Windows.Forms.ComboBox and optionally
        /// releases the managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call leave the clear button alone, and any later use
            // of the control throws through CheckDisposed.
            base.Dispose(disposing);
            if (disposing && !this.disposed)
            {
                if (this.clearButton != null)
                    this.clearButton.Dispose();

                this.disposed = true;
            }
        }

        #region Overrides
        /// <summary>Initialise layout.</summary>
        protected override void InitLayout()
        {
            CheckDisposed();
            base.InitLayout();

            // InitLayout can run more than once, so the flag keeps the text box handlers and the
            // clear button from being added twice.
            if (wired == false)
            {
                textBox.TextChanged += ToolStripTextBox_TextChanged;
                textBox.KeyDown += TextBox_KeyDown;
                textBox.KeyUp += TextBox_KeyUp;
                textBox.Leave += TextBox_Leave;
                textBox.Click += TextBox_Click;
                // Reading textBox.Handle forces the text box handle to exist before the cue banner
                // is set on it.
                Wrappers.SetCueBanner(textBox.Handle, cueBannerText);
                this.clearButton = CreateTextboxClearButton(textBox, Resources.ClearText.ToBitmap());
                this.clearButton.Click += this.ClearButton_Click;

                // The combo box stays hidden and serves only as the drop-down under the text box.
                // Owner drawing sends every row through OnDrawItem.
                DropDownStyle = ComboBoxStyle.DropDownList;
                IntegralHeight = true;
                Visible = false;
                DrawMode = DrawMode.OwnerDrawVariable;
                DoubleBuffered = true;

                wired = true;
            }
        }

        /// <summary>
        /// The on draw item.
        /// </summary>
        ///
        /// <param name="e">The e.</param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            CheckDisposed();
            base.OnDrawItem(e);
            int index = e.Index;
            // The index is -1 when there is no item to draw, for example when the list is empty.
            if (index >= 0)
            {
                e.DrawFocusRectangle();
                Rectangle boundsRectangle = e.Bounds;
                var item = Items[index];
                Location location = item as Location;

                StringFormat stringFormat = new StringFormat();
                stringFormat.LineAlignment = StringAlignment.Center;

                if (location != null)
                {
                    DrawAppropriateBackground(e);

                    // Draw the location description and collection
                    Font fontToUse = location.Used ? this.boldFont : e.Font;

                    using (var brush = new SolidBrush(this.foregroundColor))
                    {
                        e.Graphics.DrawString(location.Collection, fontToUse, brush, boundsRectangle, stringFormat);
                        // The description starts after the widest collection measured in
                        // SetDropDownWidth, which keeps the two columns aligned.
                        boundsRectangle.Offset((int)collectionWidth, 0);
                        e.Graphics.DrawString(location.Description, fontToUse, brush, boundsRectangle, stringFormat);
                    }
                }
                else
                {
                    string text = item.ToString();
                    // The group headers are told apart from the "Select All" row only by their
                    // text; headers get a scroll-bar background and cannot show as selected.
                    if (text.Equals(Resources.UsedLocationsHeader) || text.Equals(Resources.UnusedLocationsHeader))
                    {
                        e.Graphics.FillRectangle(SystemBrushes.ScrollBar, boundsRectangle);
                    }
                    else
                    {
                        DrawAppropriateBackground(e);
                    }

                    
                    // Every row that is not a location is drawn in bold italic.
                    using (var brush = new SolidBrush(this.foregroundColor))
                    {
                        using (var font = new Font(e.Font, FontStyle.Bold | FontStyle.Italic))
                        {
                            e.Graphics.DrawString(text, font, brush, boundsRectangle, stringFormat);
                        }                       
                    }
                }
            }
        }

        /// <summary>Occurs when drop-down.</summary>
        ///
        /// <param name="e">Event information to send to registered event handlers.</param>
        protected override void OnDropDown(EventArgs e)
        {
            CheckDisposed();
            base.OnDropDown(e);

            // The drop-down is parented to the text box so it opens under it. The cursor is saved
            // here and restored when the list closes.
            Parent = textBox;
            parentCursor = Parent.Cursor;
            Parent.Cursor = Cursors.Arrow;
        }

        /// <summary>Occurs when drop-down closed.</summary>
        ///
        /// <param name="e">Event information to send to registered event handlers.</param>
        protected override void OnDropDownClosed(EventArgs e)
        {
            CheckDisposed();
            base.OnDropDownClosed(e);
            // This relies on the cursor saved in OnDropDown.
            Parent.Cursor = parentCursor;
        }

        /// <summary>Occurs when selection change committed.</summary>
        ///
        /// <param name="e">Event information to send to registered event handlers.</param>
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            CheckDisposed();
            base.OnSelectionChangeCommitted(e);

            // The selected index is -1 when nothing is selected, and that case is skipped.
            int index = SelectedIndex;
            if (index >= 0 && index < Items.Count)
            {
                ProcessIndex(index);
            }
        }
        #endregion

        #region Private methods
        /// <summary>Creates text box clear button.</summary>
        ///
        /// <param name="textBox">The text box.</param>
        /// <param name="image">The image.</param>
        ///
        /// <returns>The new text box clear button.</returns>
        private static Button CreateTextboxClearButton(TextBox textBox, Image image)
        {
            var textBoxSize = textBox.ClientSize;
            var clearButton = new Button();
            // The button is 20 pixels wide and inset by 1 pixel inside the text box's client area.
            // The right margin set below keeps typed text from running under it.
            clearButton.Size = new Size(20, textBoxSize.Height - 2);
            clearButton.Location = new Point(textBoxSize.Width - clearButton.Width - 1, 1);
            clearButton.Cursor = Cursors.Default;
            clearButton.Image = image;
            clearButton.FlatStyle = FlatStyle.Flat;
            clearButton.FlatAppearance.BorderColor = PellenexColours.EditControlBackgroundColour;
            clearButton.Anchor = AnchorStyles.Right;
            textBox.Controls.Add(clearButton);
            Wrappers.SetEditControlRightMargin(textBox.Handle, clearButton.Width);
            return clearButton;
        }

        /// <summary>Clear button click.</summary>
        ///
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">      Event information to send to registered event handlers.</param>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            CheckDisposed();
            locationsManager.SelectAllIndexedLocations();
        }

        /// <summary>Tool strip text box text changed.</summary>
        ///
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">      Event information to send to registered event handlers.</param>
        private void ToolStripTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckDisposed();
            string text = ((TextBox)sender).Text;
            OnTextChanged(text);
        }

        /// <summary>Text box text changed.</summary>
        ///
        /// <param name="updated">The updated.</param>
        private void OnTextChanged(string updated)
        {
            CheckDisposed();

            // Filtering is skipped while keyboard navigation writes a description into the text
            // box, and while the manager is changing its selection.
            if (this.allowTextChanged && !locationsManager.SelectionChanging)
            {
                RebuildList(updated);
            }
        }

        /// <summary>Text box key down.</summary>
        ///
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">      Event information to send to registered event handlers.</param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            CheckDisposed();

            // With an empty list all keys fall through to the text box.
            if (Items.Count > 0)
            {
                Location location = null;
                switch (e.KeyCode)
                {
                    case Keys.Down:
                        OffsetIndex(1);
                        // OffsetIndex either moves to a location row or only opens the list. When
                        // it only opens the list, SelectedItem is null or a header row, not a
                        // location, and the text is left unchanged.
                        location = SelectedItem as Location;
                        e.Handled = true;
                        break;

                    case Keys.Up:
                        OffsetIndex(-1);
                        location = SelectedItem as Location;
                        e.Handled = true;
                        break;

                    case Keys.Escape:
                        DroppedDown = false;
                        e.Handled = true;
                        break;

                    case Keys.Return:
                        // Return with nothing highlighted selects every visible location;
                        // otherwise it acts like clicking the highlighted row.
                        if (this.SelectedIndex == -1)
                        {
                           locationsManager.SelectAllVisibleIndexedLocations();
                        }
                        else
                        {
                          ProcessIndex(this.SelectedIndex);
                        }
                        DroppedDown = false;
                        e.Handled = true;
                        break;
                }

                if (location != null)
                {
                    // The flag stops this text write from triggering a rebuild, and the finally
                    // block resets it even if the write throws. The caret goes to the end of the
                    // description.
                    this.allowTextChanged = false;
                    try
                    {
                        string description = location.Description;
                        textBox.Text = description;
                        textBox.SelectionStart = description.Length;
                    }
                    finally
                    {
                        this.allowTextChanged = true;
                    }
                }
            }
        }

        /// <summary>Text box key up.</summary>
        ///
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">      Event information to send to registered event handlers.</param>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            CheckDisposed();

            if (e.KeyCode == Keys.Tab)
            {
                // Tab selects the typed text and shows the full unfiltered list.
                textBox.SelectAll();
                RebuildList();
                ShowDropDownList();

                e.Handled = true;
            }
        }

        /// <summary>Text box leave.</summary>
        ///
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">      Event information to send to registered event handlers.</param>
        private void TextBox_Leave(object sender, EventArgs e)
        {
            CheckDisposed();
            DroppedDown = false;
        }

        /// <summary>Text box click.</summary>
        ///
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">      Event information to send to registered event handlers.</param>
        private void TextBox_Click(object sender, EventArgs e)
        {
            CheckDisposed();
            // A click always shows the full list, sorted by last use, whatever has been typed.
            RebuildList();
            ShowDropDownList();
        }

        /// <summary>Offset index.</summary>
        ///
        /// <param name="difference">The difference.</param>
        private void OffsetIndex(int difference)
        {
            CheckDisposed();

            // when pressing up and down control the selected index, otherwise, just open the list.
            if (DroppedDown)
            {
                // Row 0 is "Select All", row 1 is the first group header, and locations start at
                // row 2.
                var count = Items.Count;
                if (count > 0)
                {
                    int newIndex = this.SelectedIndex + difference;

                    // Moving down past the end, or down from above row 2, lands on row 2. Moving
                    // up above row 2 wraps to the last row.
                    if (newIndex >= count || (newIndex < 2 && difference == 1))
                    {
                        newIndex = 2;
                    }
                    else if (newIndex < 2)
                    {
                        newIndex = count - 1;
                    }

                    // Skip from end of used to start of unused.
                    if (this.visibleUsedLocationsCount > 0
                        && this.visibleUnusedLocationsCount > 0
                        && newIndex == (this.visibleUsedLocationsCount + 2))
                    {
                        newIndex += difference;
                    }

                    // The index is set only when it falls within the list.
                    if (count > newIndex)
                        this.SelectedIndex = newIndex;
                }
                else
                {
                    this.SelectedIndex = -1;
                }
            }
            else
            {
                ShowDropDownList();
            }
        }

        /// <summary>
        /// Rebuilds the list without filtering it with any text
        /// </summary>
        private void RebuildList()
        {
            CheckDisposed();
            // The unfiltered list shows the most recently used locations first.
            locationsManager.Sort("LastUsedTime", SortOrder.Descending);
            RebuildList(string.Empty);            
        }

        /// <summary>
        /// Rebuilds the list, filtering it with a certain text
        /// </summary>
        /// <param name="newText">The text</param>
        private void RebuildList(string newText)
        {
            CheckDisposed();

            // Filter the list in the locations manager
            SearchLocationManager manager = locationsManager;

            ((FilingLocationManager<Location>)manager).Refresh();
            // The text filter is applied first, then the ProjectWise locations are filtered out
            // when that option is disabled.
            manager.FilterAllWith(newText);
            manager.FilterProjectWiseLocationsIfDisabled();
            // Get the list of filtered locations
            var filteredLocations = new List<Location>(manager.VisibleAllLocations);

            this.BeginUpdate();
            try
            {
                // The list is rebuilt from scratch each time, inside BeginUpdate and EndUpdate, so
                // it is repainted once.
                Items.Clear();

                // Build the list in the combo box, with the group headers as required
                if (filteredLocations.Count > 0)
                {
                    Items.Add(Resources.SelectAllHeader);
                    // The Where queries are deferred and run once for Count and again for ToArray,
                    // each time over the same copied list.
                    var usedVisibleLocations = filteredLocations.Where(location => location.Used);
                    this.visibleUsedLocationsCount = usedVisibleLocations.Count();
                    if (this.visibleUsedLocationsCount > 0)
                    {
                        Items.Add(Resources.UsedLocationsHeader);
                        Items.AddRange(usedVisibleLocations.ToArray());
                    }

                    var unusedVisibleLocations = filteredLocations.Where(location => location.Unused);
                    this.visibleUnusedLocationsCount = unusedVisibleLocations.Count();
                    if (this.visibleUnusedLocationsCount > 0)
                    {
                        Items.Add(Resources.UnusedLocationsHeader);
                        Items.AddRange(unusedVisibleLocations.ToArray());
                    }
                }
            }
            finally
            {
                this.EndUpdate();
            }

            // Widths are measured before the list opens, so the first paint uses the new column
            // offset.
            SetDropDownWidth();
            ShowDropDownList();

            // Selection is cleared after every rebuild, so Return right after typing selects all
            // visible locations.
            this.SelectedIndex = -1;
        }

        /// <summary>Shows the drop down list.</summary>
        private void ShowDropDownList()
        {
            CheckDisposed();
            // The drop-down is open exactly when the list has items. DroppedDown is written only
            // when it differs from that, so an open list is not reopened.
            bool hasItems = Items.Count > 0;

            if (hasItems != DroppedDown)
            {
                DroppedDown = hasItems;
            }
        }

        /// <summary>
        /// Sets the width of the drop down to the size of the largest location text
        /// </summary>
        private void SetDropDownWidth()
        {
            CheckDisposed();
            var itemCollection = Items;
            // Room for a scroll bar is added only when there are more items than MaxDropDownItems
            // rows.
            int dropDownScrollBarWidth = itemCollection.Count > this.MaxDropDownItems
                                       ? SystemInformation.VerticalScrollBarWidth
                                       : 0;

            using (Graphics graphics = CreateGraphics())
            {
                // Measuring with the bold font gives the width of the widest form of each row. The
                // widths start at 1 pixel, which keeps the column offset positive.
                this.boldFont = new Font(Font, FontStyle.Bold);
                this.descriptionWidth = 1;
                this.collectionWidth = 1;

                foreach (var item in itemCollection)
                {
                    Location location = item as Location;
                    if (location != null)
                    {
                        var width = graphics.MeasureString(location.Description, this.boldFont).Width;
                        if (width > descriptionWidth)
                        {
                            descriptionWidth = width;
                        }

                        var width2 = graphics.MeasureString(location.Collection, this.boldFont).Width;
                        if (width2 > collectionWidth)
                        {
                            collectionWidth = width2;
                        }
                    }
                }

                // The drop-down is never narrower than the text box; for example, a text box 200
                // pixels wide with columns of 120 and 60 pixels gives a 200-pixel drop-down.
                this.DropDownWidth = Math.Max(this.textBox.Width, (int)(descriptionWidth + collectionWidth) + dropDownScrollBarWidth);
            }
        }

        /// <summary>
        /// Sets the index of the corresponding location as selected
        /// </summary>>
        /// <param name="index">The integer holding the index of the clicked item</param>
        private void ProcessIndex(int index)
        {
            if (0 > index )
            {
                throw new ArgumentOutOfRangeException("index", index, "Index cannot be negative");
            }
            if (index > Items.Count)
            {
                throw new ArgumentOutOfRangeException("index", index, "Index cannot be greater than the number of items available");
            }
            CheckDisposed();

            // Header and "Select All" rows are strings, so the cast gives null for them.
            Location location = Items[index] as Location;

            // Have we clicked on a location?
            if (location != null)
            {
                // If the location is currently unused, we now want to move it to the used list
                if (!location.Used)
                {
                    ((FilingLocationManager<Location>)locationsManager).PinUnused(new List<Location>() { location });
                    ((FilingLocationManager<Location>)locationsManager).Refresh();
                }
                
                locationsManager.SelectIndexedLocation(location);
            }
            // Have we clicked on 'Select All'?
            else if (index == 0)
            {
                locationsManager.SelectAllVisibleIndexedLocations();
            }
        }

        /// <summary>
        /// Draws the selection colour or the default background for the item at e
        /// </summary>
        /// <param name="e"></param>
        private void DrawAppropriateBackground(DrawItemEventArgs e)
        {
            // A selected row uses the product's selection colour instead of the system highlight.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e.Graphics.FillRectangle(new SolidBrush(PellenexColours.ControlSelectionColour), e.Bounds);
            }
            else
            {
                e.DrawBackground();
            }
        }

        /// <summary>
        /// Throws if the object has already been disposed
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(this.GetType().FullName);
        }

        #endregion
    }
}
