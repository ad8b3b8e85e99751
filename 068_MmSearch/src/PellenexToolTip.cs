/*
 * Tool tip in the shared Pellenex colours that stays up for 32767 milliseconds, about 33 seconds.
 */
using System.Windows.Forms;
using Pellenex.UserInterface;


namespace MmSearch
{
    public class PellenexToolTip : ToolTip
    {
        public PellenexToolTip() : base()
        {
            this.BackColor = PellenexColours.ControlBackgroundColour;
            this.ForeColor = PellenexColours.ControlTextColour;
            this.AutoPopDelay = 32767;
        }
    }
}
