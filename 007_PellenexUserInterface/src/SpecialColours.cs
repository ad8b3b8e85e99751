/*
 * Exposes the fixed colour treated as transparent in images: magenta.
 */
using System.Drawing;

namespace Pellenex.UserInterface
{
    public static class SpecialColours
    {
        public static Color ImageTransparentColor
        {
            get
            {
                return Color.Magenta;
            }
        }
    }
}
