namespace MmSearch {
  partial class ResultsView {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Assigned to each column header in InitializeView.
    /// </summary>
    private System.Windows.Forms.ContextMenuStrip columnsHeaderCms;
    private System.Windows.Forms.ContextMenuStrip rowCms;
    private System.Windows.Forms.ToolStripMenuItem rowCmsOpen;
    private System.Windows.Forms.ToolStripMenuItem rowCmsSelectAll;
    private System.Windows.Forms.ToolStripMenuItem rowCmsAddEditComment;
    private System.Windows.Forms.ToolStripMenuItem rowCmsCopyToLocation;
    private System.Windows.Forms.ToolStripMenuItem rowCmsMoveToLocation;
    private System.Windows.Forms.ToolStripMenuItem rowCmsDelete;
    private System.Windows.Forms.ToolStripMenuItem rowCmsExploreLocation;
    private System.Windows.Forms.ToolStripMenuItem rowCmsSendValvaRoLink;
    private System.Windows.Forms.ToolStripMenuItem rowCmsExportResults;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripMenuItem rowCmsPrint;
    private System.Windows.Forms.ToolStripMenuItem rowCmsCopy;
    private System.Windows.Forms.ToolStripMenuItem rowCmsOpenFromCache;
    /// <summary>
    /// An image column; its value is the rank image and its sort uses the Score tag set in
    /// InitializeView.
    /// </summary>
    private System.Windows.Forms.DataGridViewImageColumn columnScore;
    /// <summary>
    /// Shown as a text column so its header holds the attachment bitmap drawn in OnCellPainting.
    /// </summary>
    private System.Windows.Forms.DataGridViewTextBoxColumn columnAttachments;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnFrom;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnSenderEmailAddress;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnTo;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnToEmailAddresses;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnCc;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnCcEmailAddresses;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnSubject;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnComment;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnCategories;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnSentDate;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnSize;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnFolder;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnFileName;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnFilingLocation;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnFilingCache;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnProtocol;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnAppointmentStartTime;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnAppointmentEndTime;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnAppointmentLocation;
    /// <summary>
    /// Listed first in the column order, so it and the score column are the two image columns
    /// centred in OnCellPainting.
    /// </summary>
    private System.Windows.Forms.DataGridViewImageColumn columnMessageClass;

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.Windows.Forms.DataGridViewCellStyle attachmentsCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dateCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
      this.columnsHeaderCms = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.rowCms = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.rowCmsOpen = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsOpenFromCache = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsPrint = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsSelectAll = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsAddEditComment = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.rowCmsCopy = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsCopyToLocation = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsMoveToLocation = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.rowCmsDelete = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.rowCmsExploreLocation = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsSendValvaRoLink = new System.Windows.Forms.ToolStripMenuItem();
      this.rowCmsExportResults = new System.Windows.Forms.ToolStripMenuItem();
      this.columnScore = new System.Windows.Forms.DataGridViewImageColumn();
      this.columnAttachments = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnFrom = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnSenderEmailAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnTo = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnToEmailAddresses = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnCc = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnCcEmailAddresses = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnSubject = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnComment = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnCategories = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnSentDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnFolder = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnFileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnFilingLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnFilingCache = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnProtocol = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnAppointmentStartTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnAppointmentEndTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnAppointmentLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnMessageClass = new System.Windows.Forms.DataGridViewImageColumn();
      this.rowCms.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
      this.SuspendLayout();
      // 
      // columnsHeaderCms
      // 
      this.columnsHeaderCms.Name = "columnsHeaderCms";
      this.columnsHeaderCms.Size = new System.Drawing.Size(61, 4);
      // 
      // rowCms
      // 
      this.rowCms.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rowCmsOpen,
            this.rowCmsOpenFromCache,
            this.rowCmsPrint,
            this.rowCmsSelectAll,
            this.rowCmsAddEditComment,
            this.toolStripSeparator1,
            this.rowCmsCopy,
            this.rowCmsCopyToLocation,
            this.rowCmsMoveToLocation,
            this.toolStripSeparator2,
            this.rowCmsDelete,
            this.toolStripSeparator3,
            this.rowCmsExploreLocation,
            this.rowCmsSendValvaRoLink,
            this.rowCmsExportResults});
      this.rowCms.Name = "rowCms";
      this.rowCms.Size = new System.Drawing.Size(206, 330);
      // 
      // rowCmsOpen
      // 
      this.rowCmsOpen.Name = "rowCmsOpen";
      this.rowCmsOpen.Size = new System.Drawing.Size(205, 22);
      this.rowCmsOpen.Text = "Open";
      // 
      // rowCmsOpenFromCache
      // 
      this.rowCmsOpenFromCache.Name = "rowCmsOpenFromCache";
      this.rowCmsOpenFromCache.Size = new System.Drawing.Size(205, 22);
      this.rowCmsOpenFromCache.Text = "Open from cache";
      // 
      // rowCmsPrint
      // 
      this.rowCmsPrint.Name = "rowCmsPrint";
      this.rowCmsPrint.Size = new System.Drawing.Size(205, 22);
      this.rowCmsPrint.Text = "Print from preview...";
      // 
      // rowCmsSelectAll
      // 
      this.rowCmsSelectAll.Name = "rowCmsSelectAll";
      this.rowCmsSelectAll.Size = new System.Drawing.Size(205, 22);
      this.rowCmsSelectAll.Text = "Select all";
      // 
      // rowCmsAddEditComment
      // 
      this.rowCmsAddEditComment.Name = "rowCmsAddEditComment";
      this.rowCmsAddEditComment.Size = new System.Drawing.Size(205, 22);
      this.rowCmsAddEditComment.Text = "Add or edit comment";
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(202, 6);
      // 
      // rowCmsCopy
      // 
      this.rowCmsCopy.Name = "rowCmsCopy";
      this.rowCmsCopy.Size = new System.Drawing.Size(205, 22);
      this.rowCmsCopy.Text = "Copy";
      // 
      // rowCmsCopyToLocation
      // 
      this.rowCmsCopyToLocation.Name = "rowCmsCopyToLocation";
      this.rowCmsCopyToLocation.Size = new System.Drawing.Size(205, 22);
      this.rowCmsCopyToLocation.Text = "Copy to...";
      // 
      // rowCmsMoveToLocation
      // 
      this.rowCmsMoveToLocation.Name = "rowCmsMoveToLocation";
      this.rowCmsMoveToLocation.Size = new System.Drawing.Size(205, 22);
      this.rowCmsMoveToLocation.Text = "Move to...";
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(202, 6);
      // 
      // rowCmsDelete
      // 
      this.rowCmsDelete.Name = "rowCmsDelete";
      this.rowCmsDelete.Size = new System.Drawing.Size(205, 22);
      this.rowCmsDelete.Text = "Delete";
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(202, 6);
      // 
      // rowCmsExploreLocation
      // 
      this.rowCmsExploreLocation.Name = "rowCmsExploreLocation";
      this.rowCmsExploreLocation.Size = new System.Drawing.Size(205, 22);
      this.rowCmsExploreLocation.Text = "Explore filed folder...";
      // 
      // rowCmsSendValvaRoLink
      // 
      this.rowCmsSendValvaRoLink.Name = "rowCmsSendValvaRoLink";
      this.rowCmsSendValvaRoLink.Size = new System.Drawing.Size(205, 22);
      this.rowCmsSendValvaRoLink.Text = "Send ValvaRo link";
      // 
      // rowCmsExportResults
      // 
      this.rowCmsExportResults.Name = "rowCmsExportResults";
      this.rowCmsExportResults.Size = new System.Drawing.Size(205, 22);
      this.rowCmsExportResults.Text = "Export results...";
      // 
      // columnScore
      // 
      this.columnScore.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
      this.columnScore.DataPropertyName = "RankImage";
      this.columnScore.HeaderText = Pellenex.ValvaRo.Text.general.Rank_noun;
      this.columnScore.Name = "columnScore";
      this.columnScore.Resizable = System.Windows.Forms.DataGridViewTriState.False;
      this.columnScore.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
      this.columnScore.Width = 40;
      // 
      // columnAttachments
      // 
      this.columnAttachments.DataPropertyName = "NonEmbeddedAttachments";
      attachmentsCellStyle.Format = "0;; ";
      this.columnAttachments.DefaultCellStyle = attachmentsCellStyle;
      this.columnAttachments.HeaderText = "";
      this.columnAttachments.Name = "columnAttachments";
      this.columnAttachments.Resizable = System.Windows.Forms.DataGridViewTriState.False;
      this.columnAttachments.ToolTipText = "Attachments";
      this.columnAttachments.Width = 20;
      // 
      // columnFrom
      // 
      this.columnFrom.DataPropertyName = "From";
      this.columnFrom.HeaderText = Pellenex.ValvaRo.Text.general.From;
      this.columnFrom.Name = "columnFrom";
      // 
      // columnSenderEmailAddress
      // 
      this.columnSenderEmailAddress.DataPropertyName = "SenderEmailAddress";
      this.columnSenderEmailAddress.HeaderText = Pellenex.ValvaRo.Text.general.FromEmailAddress;
      this.columnSenderEmailAddress.Name = "columnSenderEmailAddress";
      this.columnSenderEmailAddress.Visible = false;
      // 
      // columnTo
      // 
      this.columnTo.DataPropertyName = "To";
      this.columnTo.HeaderText = Pellenex.ValvaRo.Text.general.To;
      this.columnTo.Name = "columnTo";
      // 
      // columnToEmailAddresses
      // 
      this.columnToEmailAddresses.DataPropertyName = "ToEmailAddresses";
      this.columnToEmailAddresses.HeaderText = Pellenex.ValvaRo.Text.general.ToEmailAddresses;
      this.columnToEmailAddresses.Name = "columnToEmailAddresses";
      this.columnToEmailAddresses.Visible = false;
      // 
      // columnCc
      // 
      this.columnCc.DataPropertyName = "Cc";
      this.columnCc.HeaderText = Pellenex.ValvaRo.Text.general.Cc;
      this.columnCc.Name = "columnCc";
      this.columnCc.Visible = false;
      // 
      // columnCcEmailAddresses
      // 
      this.columnCcEmailAddresses.DataPropertyName = "CcEmailAddresses";
      this.columnCcEmailAddresses.HeaderText = Pellenex.ValvaRo.Text.general.CcEmailAddresses;
      this.columnCcEmailAddresses.Name = "columnCcEmailAddresses";
      this.columnCcEmailAddresses.Visible = false;
      // 
      // columnSubject
      // 
      this.columnSubject.DataPropertyName = "Subject";
      this.columnSubject.HeaderText = "Subject";
      this.columnSubject.Name = "columnSubject";
      // 
      // columnComment
      // 
      this.columnComment.DataPropertyName = "Comment";
      this.columnComment.HeaderText = "Comment";
      this.columnComment.Name = "columnComment";
      this.columnComment.Visible = false;
      // 
      // columnCategories
      // 
      this.columnCategories.DataPropertyName = "Categories";
      this.columnCategories.HeaderText = "Categories";
      this.columnCategories.Name = "columnCategories";
      // 
      // columnSentDate
      // 
      this.columnSentDate.DataPropertyName = "SentDateLocal";
      dateCellStyle.Format = "G";
      this.columnSentDate.DefaultCellStyle = dateCellStyle;
      this.columnSentDate.HeaderText = "Sent date";
      this.columnSentDate.Name = "columnSentDate";
      // 
      // columnSize
      // 
      this.columnSize.DataPropertyName = "SizeDescription";
      this.columnSize.HeaderText = "Size";
      this.columnSize.Name = "columnSize";
      // 
      // columnFolder
      // 
      this.columnFolder.DataPropertyName = "FolderName";
      this.columnFolder.HeaderText = "Folder";
      this.columnFolder.Name = "columnFolder";
      // 
      // columnFileName
      // 
      this.columnFileName.DataPropertyName = "ItemName";
      this.columnFileName.HeaderText = "File name";
      this.columnFileName.Name = "columnFileName";
      // 
      // columnFilingLocation
      // 
      this.columnFilingLocation.DataPropertyName = "FilingLocationDescription";
      this.columnFilingLocation.HeaderText = "Filing location";
      this.columnFilingLocation.Name = "columnFilingLocation";
      // 
      // columnFilingCache
      // 
      this.columnFilingCache.DataPropertyName = "Cached";
      this.columnFilingCache.HeaderText = "Filing cache";
      this.columnFilingCache.Name = "columnFilingCache";
      // 
      // columnProtocol
      // 
      this.columnProtocol.DataPropertyName = "Protocol";
      this.columnProtocol.HeaderText = "Protocol";
      this.columnProtocol.Name = "columnProtocol";
      this.columnProtocol.Visible = false;
      // 
      // columnAppointmentStartTime
      // 
      dateCellStyle.Format = "G";
      this.columnAppointmentStartTime.DefaultCellStyle = dateCellStyle;
      this.columnAppointmentStartTime.DataPropertyName = "AppointmentStartTimeLocal";
      this.columnAppointmentStartTime.HeaderText = "Appointment start time";
      this.columnAppointmentStartTime.Name = "columnAppointmentStartTime";
      this.columnAppointmentStartTime.Visible = true;
      // 
      // columnAppointmentEndTime
      // 
      dateCellStyle.Format = "G";
      this.columnAppointmentEndTime.DefaultCellStyle = dateCellStyle;
      this.columnAppointmentEndTime.DataPropertyName = "AppointmentEndTimeLocal";
      this.columnAppointmentEndTime.HeaderText = "Appointment end time";
      this.columnAppointmentEndTime.Name = "columnAppointmentEndTime";
      this.columnAppointmentEndTime.Visible = true;
      // 
      // columnAppointmentLocation
      // 
      this.columnAppointmentLocation.DataPropertyName = "AppointmentLocation";
      this.columnAppointmentLocation.HeaderText = "Appointment location";
      this.columnAppointmentLocation.Name = "columnAppointmentLocation";
      this.columnAppointmentLocation.Visible = true;
      // 
      // columnMessageClass
      // 
      this.columnMessageClass.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
      this.columnMessageClass.DataPropertyName = "MessageClassImage";
      this.columnMessageClass.HeaderText = "Type";
      this.columnMessageClass.Name = "columnMessageClass";
      this.columnMessageClass.Resizable = System.Windows.Forms.DataGridViewTriState.False;
      this.columnMessageClass.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
      this.columnMessageClass.Width = 40;
      // 
      // ResultsView
      // 
      this.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnMessageClass,
            this.columnScore,
            this.columnAttachments,
            this.columnFrom,
            this.columnSenderEmailAddress,
            this.columnTo,
            this.columnToEmailAddresses,
            this.columnCc,
            this.columnCcEmailAddresses,
            this.columnSubject,
            this.columnComment,
            this.columnCategories,
            this.columnSentDate,
            this.columnSize,
            this.columnFolder,
            this.columnFileName,
            this.columnFilingLocation,
            this.columnFilingCache,
            this.columnProtocol,
            this.columnAppointmentStartTime,
            this.columnAppointmentEndTime,
            this.columnAppointmentLocation});
      this.ContextMenuStrip = this.rowCms;
      this.rowCms.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion
  }
}
