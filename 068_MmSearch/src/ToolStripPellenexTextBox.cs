using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace MmSearch
{
    /// <summary>
    /// Provides the space for a text box in the main ribbon of the search window
    /// </summary>
    public class ToolStripPellenexTextBox : ToolStripControlHost
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolStripPellenexTextBox"/> class.
        /// </summary>
        public ToolStripPellenexTextBox()
            : base(CreateControlInstance())
        {
        }

        /// <summary>  
        /// Gets the user control containing the text box 
        /// </summary>
        public TextBoxUserControl UnderlyingUserControl
        {
            get
            {
                // This cast cannot fail, because the hosted control is always the
                // TextBoxUserControl passed to the base constructor.
                return (TextBoxUserControl)this.Control;
            }
        }

        /// <summary>
        /// Gets the text box inside the control
        /// </summary>
        public TextBox TextBox
        {
            get
            {
                return this.UnderlyingUserControl.TextBox;
            }
        }

        /// <summary>
        /// Returns a user control containing a search text box which will be contained in the toolstrip.
        /// This user control provides explanatory tool tips for the text box in the form of bubbles.
        /// </summary>
        /// <returns>A user control containing a search text box</returns>
        private static Control CreateControlInstance()
        {
            // This is static because it runs as the base constructor argument, before the instance
            // exists.
            return new TextBoxUserControl();
        }
    }
}
