using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace MmSearch
{
    /// <summary>
    /// Text box user control.
    /// </summary>
    /// <remarks>
    /// This class is used as a workaround for getting the tooltip to work on the text box that is hosted on the tool
    /// strip. It is hooked up with tool tips and also passes certain properties through to the underlying textbox.
    /// </remarks>
    public class TextBoxUserControl : UserControl
    {
        /// <summary>
        /// The text to use as the tooltip.
        /// </summary>
        private string explanatoryText;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The hosted text box.
        /// </summary>
        private TextBox textBoxControl;

        /// <summary>
        /// The tooltip manager.
        /// </summary>
        private ToolTip explanatoryToolTip = new PellenexToolTip();

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxUserControl"/> class.
        /// </summary>
        public TextBoxUserControl()
        {
            // The hosted box must exist before the offset below sets its Location.
            this.InitializeComponent();
            
            // Arrange to fit and fill the size correctly to the height of the toolbar
            this.Resize += this.TextBoxUserControl_Resize;

            // Compensate for the low point of the speech bubble outline which reservers space for undercenders and extra border padding
            using (Graphics graphics = this.CreateGraphics())
            {
                // At 96 DPI the factor is 1 and the box sits 7 pixels down. At 144 DPI the factor
                // is 0.667 and the offset 4.67, which the cast truncates to 4.
                double dpiConversionFactor = 96d / graphics.DpiY;
                double offset = 7d * dpiConversionFactor;
                this.textBoxControl.Location = new Point(0, (int)offset);
            }
        }

        /// <summary>
        /// Gets the underlying text box.
        /// </summary>
        public TextBox TextBox
        {
            get
            {
                return this.textBoxControl;
            }
        }

        /// <summary>
        /// Gets or sets the string displayed when the managed browser button is hovered over
        /// </summary>
        public string ExplanatoryText
        {
            get
            {
                return this.explanatoryText;
            }

            set
            {
                // The tooltip is re-registered only when the text really changes.
                if (value != this.explanatoryText)
                {
                    this.explanatoryText = value;
                    this.explanatoryToolTip.SetToolTip(this.TextBox, this.explanatoryText);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it may be null here.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Stretch text box to width of container when the container is resized.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void TextBoxUserControl_Resize(object sender, System.EventArgs e)
        {
            // This keeps the hosted box as wide as this control whenever the tool strip resizes
            // it.
            this.textBoxControl.Width = this.Width;
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxControl = new TextBox();
            this.SuspendLayout();

            // textBoxControl
            this.textBoxControl.BorderStyle = BorderStyle.None;
            this.textBoxControl.Name = "textBoxControl";
            this.textBoxControl.TabIndex = 0;
            this.textBoxControl.Dock = DockStyle.Fill;

            // TextBoxUserControl
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Padding = new Padding(5);
            this.Controls.Add(this.textBoxControl);
            this.Name = "TextBoxUserControl";
            this.Size = new Size(100, 30);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
