namespace MmSearch
{
    partial class LocationsDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.buttonCancel = new Pellenex.UserInterface.PellenexButton();
            this.buttonOK = new Pellenex.UserInterface.PellenexDefaultButton();
            this.textBoxFilter = new TextBoxUserControl();
            this.locationsView = new System.Windows.Forms.DataGridView();
            this.columnLastUsed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnCollection = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnPathLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rowContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.markAsContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonSelectAll = new Pellenex.UserInterface.PellenexButton();
            this.optionsComboBox = new PellenexComboBox();
            this.labelList = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.locationsView)).BeginInit();
            this.rowContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(361, 393);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 25);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOK.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonOK.Location = new System.Drawing.Point(271, 393);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 25);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFilter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxFilter.Location = new System.Drawing.Point(12, 12);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Size = new System.Drawing.Size(262, 30);
            this.textBoxFilter.TabIndex = 0;
            // 
            // locationsView
            // 
            this.locationsView.AllowUserToAddRows = false;
            this.locationsView.AllowUserToDeleteRows = false;
            this.locationsView.AllowUserToOrderColumns = true;
            this.locationsView.AllowUserToResizeRows = false;
            this.locationsView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.locationsView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.locationsView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.locationsView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.locationsView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnLastUsed,
            this.columnCollection,
            this.columnDescription,
            this.columnPathLocation});
            this.locationsView.Location = new System.Drawing.Point(12, 52);
            this.locationsView.Name = "locationsView";
            this.locationsView.ReadOnly = true;
            this.locationsView.RowHeadersVisible = false;
            this.locationsView.RowTemplate.ContextMenuStrip = this.rowContextMenu;
            this.locationsView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.locationsView.Size = new System.Drawing.Size(429, 331);
            this.locationsView.TabIndex = 3;
            this.locationsView.VirtualMode = true;
            this.locationsView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.LocationsView_CellDoubleClick);
            this.locationsView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.LocationsView_CellValueNeeded);
            this.locationsView.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.LocationsView_ColumnHeaderMouseClick);
            this.locationsView.SelectionChanged += new System.EventHandler(this.LocationsView_SelectionChanged);
            this.locationsView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LocationsView_KeyDown);
            // 
            // columnLastUsed
            // 
            this.columnLastUsed.DataPropertyName = "LastUsedTimeLocal";
            dataGridViewCellStyle2.Format = "G";
            this.columnLastUsed.DefaultCellStyle = dataGridViewCellStyle2;
            this.columnLastUsed.HeaderText = "Last used";
            this.columnLastUsed.Name = "columnLastUsed";
            // 
            // columnCollection
            // 
            this.columnCollection.DataPropertyName = "Collection";
            this.columnCollection.HeaderText = "Collection";
            this.columnCollection.Name = "columnCollection";
            this.columnCollection.ReadOnly = true;
            this.columnCollection.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnCollection.Width = 127;
            // 
            // columnDescription
            // 
            this.columnDescription.DataPropertyName = "Description";
            this.columnDescription.HeaderText = "Description";
            this.columnDescription.Name = "columnDescription";
            this.columnDescription.ReadOnly = true;
            this.columnDescription.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnDescription.Width = 127;
            // 
            // columnPathLocation
            // 
            this.columnPathLocation.DataPropertyName = "DisplayPath";
            this.columnPathLocation.FillWeight = 150F;
            this.columnPathLocation.HeaderText = "Location";
            this.columnPathLocation.Name = "columnPathLocation";
            this.columnPathLocation.ReadOnly = true;
            this.columnPathLocation.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnPathLocation.Width = 191;
            // 
            // rowContextMenu
            // 
            this.rowContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.markAsContextMenuItem});
            this.rowContextMenu.Name = "rowContextMenu";
            this.rowContextMenu.Size = new System.Drawing.Size(144, 26);
            // 
            // markAsContextMenuItem
            // 
            this.markAsContextMenuItem.Name = "markAsContextMenuItem";
            this.markAsContextMenuItem.Size = new System.Drawing.Size(143, 22);
            this.markAsContextMenuItem.Text = "Mark as used";
            this.markAsContextMenuItem.Click += new System.EventHandler(this.MarkAs_Click);
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSelectAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSelectAll.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSelectAll.Location = new System.Drawing.Point(12, 393);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(80, 25);
            this.buttonSelectAll.TabIndex = 4;
            this.buttonSelectAll.Text = "Select all";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.ButtonSelectAllClick);
            // 
            // optionsComboBox
            // 
            this.optionsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.optionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.optionsComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.optionsComboBox.FormattingEnabled = true;
            this.optionsComboBox.Items.AddRange(new object[] {
            "All locations",
            "Used locations",
            "Unused locations"});
            this.optionsComboBox.Location = new System.Drawing.Point(313, 12);
            this.optionsComboBox.Name = "optionsComboBox";
            this.optionsComboBox.Size = new System.Drawing.Size(128, 30);
            this.optionsComboBox.TabIndex = 2;
            this.optionsComboBox.SelectedIndexChanged += new System.EventHandler(this.OptionsComboBox_SelectedIndexChanged);
            // 
            // labelList
            // 
            this.labelList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelList.AutoSize = true;
            this.labelList.Location = new System.Drawing.Point(282, 20);
            this.labelList.Name = "labelList";
            this.labelList.Size = new System.Drawing.Size(27, 13);
            this.labelList.TabIndex = 1;
            this.labelList.Text = "List:";
            // 
            // LocationsDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(453, 428);
            this.ControlBox = false;
            this.Controls.Add(this.locationsView);
            this.Controls.Add(this.labelList);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.optionsComboBox);
            this.Controls.Add(this.buttonSelectAll);
            this.Controls.Add(this.textBoxFilter);
            this.Controls.Add(this.buttonOK);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(461, 216);
            this.Name = "LocationsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "All Locations";
            ((System.ComponentModel.ISupportInitialize)(this.locationsView)).EndInit();
            this.rowContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private Pellenex.UserInterface.PellenexButton buttonCancel;
        private TextBoxUserControl textBoxFilter;
        private Pellenex.UserInterface.PellenexDefaultButton buttonOK;
        private System.Windows.Forms.DataGridView locationsView;
        private Pellenex.UserInterface.PellenexButton buttonSelectAll;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnLastUsed;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnCollection;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDescription;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPathLocation;
        private PellenexComboBox optionsComboBox;
        private System.Windows.Forms.ContextMenuStrip rowContextMenu;
        private System.Windows.Forms.ToolStripMenuItem markAsContextMenuItem;
        private System.Windows.Forms.Label labelList;
    }
}
