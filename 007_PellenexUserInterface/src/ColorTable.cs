/*
 * Supplies a ProfessionalColorTable whose overridden gradient, border and fill properties resolve
 * to a few PellenexColours values plus one fixed grey for separators. A ToolStrip renderer reads
 * these properties while it paints, and each getter returns a field or a constant, so the colours
 * cannot change once the instance is built. The constructor seeds three gradient fields from the
 * container background. Most hover, press, panel and overflow gradients read those fields, so
 * these areas paint in the background colour. Highlights come only from the two selection colours.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pellenex.UserInterface
{
    /// <summary>
    /// Colour table for ToolStrip renderers that flattens every gradient to one colour from
    /// PellenexColours, so menus, toolbars and status bars draw as solid fills.
    /// </summary>
    public class ColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// Fill for drop-downs, image margins, check marks and the strip border. It is also the
        /// source for the three gradient fields below.
        /// </summary>
        private Color backgroundColor = PellenexColours.ContainerBackgroundColour;
        /// <summary>
        /// Outline colour for hovered buttons and fill for checked items that are hovered or
        /// pressed.
        /// </summary>
        private Color selectionColor = PellenexColours.ControlHoverBorderColour;
        /// <summary>
        /// Used for both the fill and the border of a highlighted menu item, so the item shows as
        /// one block with no contrasting outline.
        /// </summary>
        private Color menuitemSelectionColor = PellenexColours.ControlSelectionColour;
        private Color backgroundGradientBegin;
        private Color backgroundGradientMiddle;
        private Color backgroundGradientEnd;
        /// <summary>
        /// Menu strips and toolstrips start from the same palette colour but read separate fields.
        /// </summary>
        private Color menuBackgroundColour = PellenexColours.ToolStripBackgroundColour;
        private Color toolstripBackgroundColour = PellenexColours.ToolStripBackgroundColour;

        /// <summary>
        /// Field initializers run before this body, so backgroundColor is already set when it is
        /// copied into the three gradient stops.
        /// </summary>
        public ColorTable()
        {
            backgroundGradientBegin = backgroundColor;
            backgroundGradientMiddle = backgroundColor;
            backgroundGradientEnd = backgroundColor;
        }

        /// <summary>
        /// Begin and end return the same colour, so the menu bar shows no visible gradient.
        /// </summary>
        public override Color MenuStripGradientBegin
        {
            get
            {
                return menuBackgroundColour;
            }
        }

        public override Color MenuStripGradientEnd
        {
            get
            {
                return menuBackgroundColour;
            }
        }

        public override Color ToolStripGradientBegin
        {
            get
            {
                return toolstripBackgroundColour;
            }
        }

        public override Color ToolStripGradientEnd
        {
            get
            {
                return toolstripBackgroundColour;
            }
        }

        public override Color ToolStripGradientMiddle
        {
            get
            {
                return toolstripBackgroundColour;
            }
        }

        /// <summary>
        /// The status strip paints in the container background rather than the toolstrip colour.
        /// </summary>
        public override Color StatusStripGradientBegin
        {
            get
            {
                return this.backgroundGradientBegin;
            }
        }

        public override Color StatusStripGradientEnd
        {
            get
            {
                return this.backgroundGradientEnd;
            }
        }

        /// <summary>
        /// Selected and pressed menu-item gradients use the container background, while the hover
        /// fill itself comes from MenuItemSelected.
        /// </summary>
        public override Color MenuItemSelectedGradientBegin
        {
            get
            {
                return this.backgroundGradientBegin;
            }
        }

        public override Color MenuItemSelectedGradientEnd
        {
            get
            {
                return this.backgroundGradientEnd;
            }
        }

        public override Color MenuItemPressedGradientBegin
        {
            get
            {
                return this.backgroundGradientBegin;
            }
        }

        public override Color MenuItemPressedGradientEnd
        {
            get
            {
                return this.backgroundGradientEnd;
            }
        }

        public override Color MenuItemPressedGradientMiddle
        {
            get
            {
                return this.backgroundGradientMiddle;
            }
        }

        public override Color MenuItemBorder
        {
            get
            {
                return this.menuitemSelectionColor;
            }
        }

        /// <summary>
        /// Button hover and press gradients match the background, so a hovered or pressed button is
        /// shown only by the ButtonSelectedBorder outline in selectionColor.
        /// </summary>
        public override Color ButtonSelectedGradientBegin
        {
            get
            {
                return this.backgroundGradientBegin;
            }
        }

        public override Color ButtonSelectedGradientEnd
        {
            get
            {
                return this.backgroundGradientEnd;
            }
        }

        public override Color ButtonSelectedGradientMiddle
        {
            get
            {
                return this.backgroundGradientMiddle;
            }
        }

        public override Color ButtonPressedGradientBegin
        {
            get
            {
                return this.backgroundGradientBegin;
            }
        }

        public override Color ButtonPressedGradientEnd
        {
            get
            {
                return this.backgroundGradientEnd;
            }
        }

        public override Color ButtonPressedGradientMiddle
        {
            get
            {
                return this.backgroundGradientMiddle;
            }
        }

        public override Color ButtonSelectedBorder
        {
            get
            {
                return this.selectionColor;
            }
        }

        /// <summary>
        /// Matches the image margin stops below, so the icon column blends into the drop-down body.
        /// </summary>
        public override Color ToolStripDropDownBackground
        {
            get
            {
                return this.backgroundColor;
            }
        }

        public override Color ImageMarginGradientBegin
        {
            get
            {
                return this.backgroundGradientBegin;
            }
        }
        public override Color ImageMarginGradientEnd
        {
            get
            {
                return this.backgroundColor;
            }
        }

        public override Color ImageMarginGradientMiddle
        {
            get
            {
                return this.backgroundColor;
            }
        }

        /// <summary>
        /// Unchecked check areas blend in, and checked ones switch to selectionColor when hovered
        /// or pressed.
        /// </summary>
        public override Color CheckBackground
        {
            get
            {
                return this.backgroundColor;
            }
        }

        public override Color MenuItemSelected
        {
            get
            {
                return this.menuitemSelectionColor;
            }
        }

        public override Color CheckSelectedBackground
        {
            get
            {
                return this.selectionColor;
            }
        }

        public override Color CheckPressedBackground
        {
            get
            {
                return this.selectionColor;
            }
        }

        /// <summary>
        /// A fixed system grey rather than a palette value.
        /// </summary>
        public override Color SeparatorDark
        {
            get
            {
                return Color.DarkGray;
            }
        }

        /// <summary>
        /// The border matches the container background, so toolstrips show no visible outline
        /// against it.
        /// </summary>
        public override Color ToolStripBorder
        {
            get
            {
                return this.backgroundColor;
            }
        }

        /// <summary>
        /// The overflow chevron button paints like any other button, using the flat background.
        /// </summary>
        public override Color OverflowButtonGradientBegin
        {
            get
            {
                return this.backgroundGradientBegin;
            }
        }

        public override Color OverflowButtonGradientEnd
        {
            get
            {
                return this.backgroundGradientEnd;
            }
        }

        public override Color OverflowButtonGradientMiddle
        {
            get
            {
                return this.backgroundGradientMiddle;
            }
        }

        public override Color ToolStripPanelGradientBegin
        {
            get
            {
                return backgroundGradientBegin;
            }
        }

        public override Color ToolStripPanelGradientEnd
        {
            get
            {
                return backgroundGradientEnd;
            }
        }

        public override Color ButtonSelectedHighlightBorder
        {
            //override to make the button selected highlight border to be in selection colour
            get
            {
                return this.selectionColor;
            }
        }
    }
}
