using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pellenex.UserInterface
{
    /// <summary>
    /// Accent-coloured counterpart of PellenexButton with the same 80 by 25 minimum size and the
    /// same hover-border scheme.
    /// </summary>
    public class PellenexDefaultButton : Button
    {

        public PellenexDefaultButton()
        {
            MinimumSize = new Size(80, 25);

            // As with PellenexButton, these FlatAppearance colours only take effect when FlatStyle
            // is Flat, which is not set here.
            FlatAppearance.BorderColor = PellenexColours.DefaultButtonBorderColour;
            BackColor = PellenexColours.DefaultButtonBackgroundColour;

            FlatAppearance.MouseOverBackColor = PellenexColours.DefaultButtonHoverBackgroundColour;
            FlatAppearance.MouseDownBackColor = PellenexColours.DefaultButtonPressedBackgroundColour;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The border takes the hover fill colour, which is the same decorator as the resting
            // border, so under the shown sets it does not visibly change.
            FlatAppearance.BorderColor = PellenexColours.DefaultButtonHoverBackgroundColour;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Restores the border set in the constructor; keep both in step if the role changes.
            FlatAppearance.BorderColor = PellenexColours.DefaultButtonBorderColour;
        }
    }
}
