/*
 * Shows a fixed dialog with two single-date calendars for choosing the start and end of a
 * sent-date range, with a label above each that shows the chosen date. Changing either calendar
 * goes to its handler, which updates that label, stores the date in the matching field and raises
 * DateChanged with StartDate and EndDate. Closing only hides the window, so the same instance and
 * its chosen dates can be shown again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using MmSearch.Properties;

namespace MmSearch
{
    internal class DateSelectionWindow : Form
    {
        private IContainer components;
        /// <summary>
        /// Both dates start as today, so picking today on a freshly opened calendar is treated as
        /// no change by the handlers below.
        /// </summary>
        private DateTime startDate = DateTime.Today;
        private DateTime endDate = DateTime.Today;
        private ExtendedMonthCalendar startDateControl;
        private ExtendedMonthCalendar endDateControl;
        private Label labelFrom;
        private Label labelTo;
        private Panel panel1;
        private Splitter splitter1;

        public DateSelectionWindow()
        {
            this.InitializeComponent();
            // The labels are filled here, after InitializeComponent, because the calendars and
            // labels don't exist before it runs.
            this.labelTo.Text = Resources.DateSelectionTo + this.endDateControl.SelectionStart.ToShortDateString();
            this.labelFrom.Text = Resources.DateSelectionFrom + this.startDateControl.SelectionStart.ToShortDateString();

        }

        public event EventHandler<DateRangeEventArgs> DateChanged;

        public DateTime StartDate
        {
            get
            {
                return this.startDate;
            }
        }

        public DateTime EndDate
        {
            get
            {
                // Returns midnight of the day after the chosen end date, so a range ending here
                // covers the whole last day: an end of 5 March gives 6 March 00:00.
                return this.endDate.AddDays(1);
            }
        }

        internal void OnDateChanged()
        {
            var handler = this.DateChanged;
            if (handler != null)
            {
                var e = new DateRangeEventArgs(this.StartDate, this.EndDate);
                handler(this, e);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With the designer's 409-pixel panel this puts the "to" label at 409 / 2 + 40 = 244
            // pixels, using integer division.
            this.labelTo.Left = (this.panel1.Width / 2) + 40;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps the form and its fields alive, so later reads
            // of StartDate and EndDate still work.
            e.Cancel = true;
            this.Hide();

            base.OnClosing(e);
        }

        private void DateTo_DateChanged(object sender, DateRangeEventArgs e)
        {
            // Returns early when the picked date equals the stored one, so DateChanged isn't
            // raised twice for the same end date.
            if (this.endDate.Date.Equals(e.Start)) return;

            this.labelTo.Text = Resources.DateSelectionTo + e.Start.ToShortDateString();
            this.endDate = this.endDateControl.SelectionStart;
            this.OnDateChanged();
        }

        private void DateFrom_DateChanged(object sender, DateRangeEventArgs e)
        {
            if (this.startDate.Date.Equals(e.Start)) return;

            this.labelFrom.Text = Resources.DateSelectionFrom + e.Start.ToShortDateString();
            this.startDate = this.startDateControl.SelectionStart;
            this.OnDateChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both calendars allow only one selected day and are wired to their DateChanged handlers
        /// here; the label panel docks at the top, with the calendars docked left and right below
        /// it.
        /// </summary>
        private void InitializeComponent()
        {
            this.startDateControl = new ExtendedMonthCalendar();
            this.endDateControl = new ExtendedMonthCalendar();
            this.labelFrom = new Label();
            this.labelTo = new Label();
            this.panel1 = new Panel();
            this.splitter1 = new Splitter();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // startDateControl
            // 
            this.startDateControl.Dock = DockStyle.Left;
            this.startDateControl.Location = new System.Drawing.Point(0, 32);
            this.startDateControl.MaxSelectionCount = 1;
            this.startDateControl.Name = "startDateControl";
            this.startDateControl.ShowWeekNumbers = true;
            this.startDateControl.TabIndex = 1;
            this.startDateControl.DateChanged += new DateRangeEventHandler(this.DateFrom_DateChanged);
            // 
            // endDateControl
            // 
            this.endDateControl.Dock = DockStyle.Right;
            this.endDateControl.Location = new System.Drawing.Point(160, 32);
            this.endDateControl.MaxSelectionCount = 1;
            this.endDateControl.Name = "endDateControl";
            this.endDateControl.ShowWeekNumbers = true;
            this.endDateControl.TabIndex = 2;
            this.endDateControl.DateChanged += new DateRangeEventHandler(this.DateTo_DateChanged);
            // 
            // labelFrom
            // 
            this.labelFrom.AutoSize = true;
            this.labelFrom.Location = new System.Drawing.Point(40, 9);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new System.Drawing.Size(30, 13);
            this.labelFrom.TabIndex = 3;
            this.labelFrom.Text = "From";
            // 
            // labelTo
            // 
            this.labelTo.AutoSize = true;
            this.labelTo.Location = new System.Drawing.Point(230, 9);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(20, 13);
            this.labelTo.TabIndex = 4;
            this.labelTo.Text = "To";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelTo);
            this.panel1.Controls.Add(this.labelFrom);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(409, 32);
            this.panel1.TabIndex = 5;
            // 
            // splitter1
            // 
            this.splitter1.Dock = DockStyle.Bottom;
            this.splitter1.Location = new System.Drawing.Point(249, 47);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(0, 163);
            this.splitter1.TabIndex = 6;
            this.splitter1.TabStop = false;
            // 
            // DateSelectionWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(409, 210);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.endDateControl);
            this.Controls.Add(this.startDateControl);
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DateSelectionWindow";
            this.Text = "Select Sent Date Range";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
