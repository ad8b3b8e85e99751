/*
 * A WinForms button themed from PellenexColours. The constructor copies the button colours into
 * BackColor and FlatAppearance. The mouse enter and leave overrides swap the flat border between
 * the hover fill colour and the normal border colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pellenex.UserInterface
{ 
    public class PellenexButton : Button
    {

        public PellenexButton()
        {
            MinimumSize = new Size(80, 25);

            FlatAppearance.BorderColor = PellenexColours.ButtonBorderColour;
            BackColor = PellenexColours.ButtonBackgroundColour;

            FlatAppearance.MouseOverBackColor = PellenexColours.ButtonHoverBackgroundColour;
            FlatAppearance.MouseDownBackColor = PellenexColours.ButtonPressedBackgroundColour;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The border takes the hover fill colour (grey 204 under GrayColourSet), so border and
            // fill match while the pointer is over the button.
            FlatAppearance.BorderColor = PellenexColours.ButtonHoverBackgroundColour;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            FlatAppearance.BorderColor = PellenexColours.ButtonBorderColour;
        }
    }
}
