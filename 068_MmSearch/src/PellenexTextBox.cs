/*
 * Text box that draws a one-pixel solid border over the standard painting. It uses the normal
 * border colour, and switches to the hover border colour while the pointer is over the control.
 */
using System.Drawing;
using System.Windows.Forms;
using Pellenex.UserInterface;

namespace MmSearch
{
    public class PellenexTextBox : TextBox
    {
        private Color borderColor = PellenexColours.ControlBorderColour;
        private static int WM_PAINT = 0x000F;

        protected override void WndProc(ref Message m)
        {
            // Base painting runs first so the border lands on top of it; 0x000F is the Win32 paint
            // message.
            base.WndProc(ref m);

            if (m.Msg == WM_PAINT)
            {
                using (Graphics g = Graphics.FromHwnd(Handle))
                {
                    ControlPaint.DrawBorder(g,
                                            ClientRectangle,
                                            borderColor,
                                            ButtonBorderStyle.Solid);
                }
            }
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            base.OnMouseEnter(e);

            borderColor = PellenexColours.ControlHoverBorderColour;
            // Invalidate forces a repaint so the new border colour shows at once.
            Invalidate();
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);

            borderColor = PellenexColours.ControlBorderColour;

            Invalidate();
        }
    }
}
