using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Diagnostics.CodeAnalysis;
using System;

namespace MmSearch
{
    /// <summary>
    /// A toolstrip track bar
    /// </summary>
    [DesignerCategory("code")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Couplings required for function")]
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]    
    internal class ToolStripTrackBar : ToolStripControlHost
    {
        /// <summary>
        /// Text for range on the current slider value
        /// </summary>
        private string dateRangeText;

        /// <summary>
        /// Start date text returned by the track bar
        /// Defaults to [minimum], causes all records to be included in date range
        /// </summary>
        private string startDate = "minimum";

        /// <summary>
        /// End date text returned by the track bar
        /// Defaults to [maximum], causes all records to be included in date range
        /// </summary>
        private string endDate = "maximum";

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolStripTrackBar"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor is public and parameterless - it is used by the designer.
        /// </remarks>
        public ToolStripTrackBar()
            : base(CreateControlInstance())
        {
            // Only the label is set here. The start and end fields already hold the tokens for the
            // initial value 0, and DateChanged is not raised.
            this.ResetDateRangeText();
        }

        /// <summary>
        /// Event handler notifies wiring classes when the date has changed after scrolling.
        /// </summary>  
        public event EventHandler<EventArgs> DateChanged;

        /// <summary>
        /// Gets a string containing the start date
        /// </summary>     
        public string StartDate
        {
            get
            {
                return this.startDate;
            }
        }

        /// <summary>
        /// Gets a string containing the end date
        /// </summary>      
        public string EndDate
        {
            get
            {
                return this.endDate;
            }
        }

        /// <summary>
        /// Gets a string describing the selected date range
        /// </summary>
        public string DateRangeText
        {
            get
            {
                return this.dateRangeText;
            }
        }
        
        /// <summary>
        /// Gets or sets track bar value
        /// </summary>
        [DefaultValue(0)]
        public int Value
        {
            get
            {
                return this.TrackBar.Value;
            }

            set
            {
                // TrackBar throws ArgumentOutOfRangeException for values outside 0 to 7. A new
                // valid value raises ValueChanged, and so DateChanged.
                this.TrackBar.Value = value;
            }
        }

        /// <summary>
        /// Gets the underlying track bar
        /// </summary>
        public TrackBar TrackBar
        {
            get
            {
                // This is always a TrackBar, because the host is built from CreateControlInstance.
                return this.Control as TrackBar;
            }
        }

        /// <summary> 
        /// Gets Default size for track bar
        /// </summary>   
        protected override Size DefaultSize
        {
            get
            {
                return new Size(200, 16);
            }
        }

        /// <summary>
        /// Force dispatch of change event to wiring classes
        /// </summary>  
        public void OnDateChanged()
        {
            // This is public so callers can raise DateChanged without a value change and have
            // listeners re-read StartDate and EndDate.
            EventHandler<EventArgs> handler = this.DateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hook the track bar value change event on construction so that the attached classes are informed of the date range.
        /// </summary>
        /// <param name="control">The track bar.</param>
        protected override void OnSubscribeControlEvents(Control control)
        {    
            // The host calls this when the control is attached. Every value change, whether from
            // the user or the Value setter, then reaches TriggerDateChange.
            base.OnSubscribeControlEvents(control);
            
            ((control as TrackBar)).ValueChanged += new EventHandler(this.TrackBarValueChanged);        
        }

        /// <summary>
        /// Clean up on destruction
        /// </summary>
        /// <param name="control">The track bar control.</param>
        protected override void OnUnsubscribeControlEvents(Control control)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added on subscribe.
            base.OnUnsubscribeControlEvents(control);
            
            ((control as TrackBar)).ValueChanged -= new EventHandler(this.TrackBarValueChanged);        
        }

        /// <summary>
        /// Create an instance of a trackbar for the date range control
        /// </summary>
        /// <returns>A trackbar control</returns>
        private static Control CreateControlInstance()
        {
            // Maximum 7 matches the eight cases in ResetDateRangeText and BuildDateVariables, with
            // Minimum left at 0, so change them together. LargeChange 1 makes Page Up and Page
            // Down move one step, and AutoSize false lets the 16 pixel height hold.
            return new TrackBar()
            {
                AutoSize = false,
                Height = 16,
                Maximum = 7,
                LargeChange = 1
            };
        }
        
        /// <summary>
        /// When the value of the slider changes determine what has changed
        /// and map it onto date string variables.
        /// </summary>
        /// <param name="sender">The track bar.</param>
        /// <param name="e">Event arguments.</param>
        private void TrackBarValueChanged(object sender, EventArgs e)
        {
            this.TriggerDateChange();
        }

        /// <summary>
        /// Reset the date control text and variables when the value changed.
        /// </summary>
        private void TriggerDateChange()
        {
            // The label and tokens are updated before the event is raised, so handlers read the
            // new range.
            this.ResetDateRangeText();
            this.BuildDateVariables();
            this.OnDateChanged();
        }

        /// <summary>
        /// Resets the date range text depending on the track bar value.
        /// </summary>
        private void ResetDateRangeText()
        {                        
            int trackerValue = this.Value;
            // A value outside 0 to 7 leaves the label empty.
            this.dateRangeText = string.Empty;
            switch (trackerValue)
            {
                case 0:
                    this.dateRangeText = "Anytime";
                    break;
                case 1:
                    this.dateRangeText = "< 1 year";
                    break;
                case 2:
                    this.dateRangeText = "< 6 months";
                    break;
                case 3:
                    this.dateRangeText = "< 3 months";
                    break;
                case 4:
                    this.dateRangeText = "< 1 month";
                    break;
                case 5:
                    this.dateRangeText = "< 1 week";
                    break;
                case 6:
                    this.dateRangeText = "< 3 days";
                    break;
                case 7:
                    this.dateRangeText = "Today's";
                    break;
            }                      
        }

        /// <summary>
        /// Create the variable strings from the slider values
        /// </summary>    
        private void BuildDateVariables()
        {
            // End date is fixed.
            this.endDate = "maximum";

            // Calculate text string describing time difference
            int trackerValue = this.Value;
            // Each case sets the start token for the date filter, with higher values giving a
            // shorter span. A value outside 0 to 7 keeps the previous start.
            switch (trackerValue)
            {
                case 0:
                    // Maximum time span - Anytime
                    this.startDate = "minimum";
                    break;
                case 1:
                    // Last year
                    this.startDate = "-1y";
                    break;
                case 2:
                    // Last 6 months
                    this.startDate = "-6m";
                    break;
                case 3:
                    // Last 3 months
                    this.startDate = "-3m";
                    break;
                case 4:
                    // Last month
                    this.startDate = "-1m";
                    break;
                case 5:
                    // Last week
                    this.startDate = "-1w";
                    break;
                case 6:
                    // Last 2 days (used instead of 3)
                    this.startDate = "-2d";
                    break;
                case 7:
                    // Today's
                    this.startDate = "today";
                    break;
                default:
                    break;
            }
        }
    }
}
