/*
 * Maps UI roles, such as button borders, table rows and progress bars, onto entries of one private
 * palette, so controls ask for a role rather than a raw shade. The palette is a GrayColourSet
 * created by the field initialiser. Each property forwards to a virtual getter on every read, so
 * the value comes from the grey override where one exists and from ColourSet otherwise. Many roles
 * share one entry, so changing that entry shifts every role bound to it.
 */
using System.Drawing;

namespace Pellenex.UserInterface
{
    public static class PellenexColours
    {
        /// <summary>
        /// Only this initialiser assigns the field, and it is not readonly. Because the getters
        /// read it on every call, a different ColourSet here would recolour every role for later
        /// reads. Values already copied into a control, such as a PellenexButton's BackColor, would
        /// stay as they were.
        /// </summary>
        private static ColourSet colourSet = new GrayColourSet();

        /// <summary>
        /// Resolves to GrayColourSet's PellenexLightestShade, which is white (255, 255, 255). Under
        /// the base ColourSet it would be PellenexShade10 (255, 229, 229).
        /// </summary>
        public static Color ControlBackgroundColour { get => colourSet.PellenexLightestShade; }
        public static Color ControlDarkBackgroundColour { get => colourSet.PellenexShade10; }

        /// <summary>
        /// Uses the same entry as ButtonBorderColour (PellenexShade40, grey 153), so the two stay
        /// in step.
        /// </summary>
        public static Color ControlBorderColour { get => colourSet.PellenexShade40; }

        public static Color ButtonTextColour { get => colourSet.PellenexDarkestShade; }
        public static Color ButtonBorderColour { get => colourSet.PellenexShade40; }
        public static Color ButtonBackgroundColour { get => colourSet.PellenexShade05; }
        /// <summary>
        /// PellenexButton uses this for the hover fill and also, in OnMouseEnter, for the hover
        /// border.
        /// </summary>
        public static Color ButtonHoverBackgroundColour { get => colourSet.PellenexShade20; }
        public static Color ButtonSelectionBackgroundColour { get => colourSet.PellenexShade10; }
        public static Color ButtonSelectionBorderColour { get => colourSet.PellenexDecorator; }
        public static Color ButtonPressedBackgroundColour { get => colourSet.PellenexShade15; }

        public static Color DefaultButtonTextColour { get => colourSet.PellenexDarkestShade; }
        /// <summary>
        /// Under GrayColourSet this is the light accent (193, 240, 245), and the border on the next
        /// line is the darker accent (59, 183, 194).
        /// </summary>
        public static Color DefaultButtonBackgroundColour { get => colourSet.PellenexDecoratorLight; }//active
        public static Color DefaultButtonBorderColour { get => colourSet.PellenexDecorator; }//active
        /// <summary>
        /// PellenexDefaultButton also uses this colour for its hover border, not just the hover
        /// fill.
        /// </summary>
        public static Color DefaultButtonHoverBackgroundColour { get => colourSet.PellenexDecorator; }//mouse over
        /// <summary>
        /// Pressed and selected default buttons both use PellenexDecoratorMedium, which
        /// GrayColourSet overrides with a yellow (255, 209, 65).
        /// </summary>
        public static Color DefaultButtonPressedBackgroundColour { get => colourSet.PellenexDecoratorMedium; }//pressed
        public static Color DefaultButtonSelectionBackgroundColour { get => colourSet.PellenexDecoratorMedium; }//selected
        public static Color DefaultButtonSelectionBorderColour { get => colourSet.PellenexDecorator; }//selected

        public static Color DisabledButtonTextColour { get => colourSet.PellenexShade50; }
        public static Color DisabledButtonBorderColour { get => colourSet.PellenexShade20; }
        public static Color DisabledButtonBackgroundColour { get => colourSet.PellenexShade10; }

        /// <summary>
        /// Reads the same entries as RibbonButtonHoverColour and RibbonButtonPressedColour below,
        /// so each pair returns identical colours.
        /// </summary>
        public static Color ButtonHoverColour { get => colourSet.PellenexDecoratorLight; }//mouse over ribbons
        public static Color ButtonPressedColour { get => colourSet.PellenexDecorator; }//pressed for ribbons

        public static Color RibbonButtonHoverColour { get => colourSet.PellenexDecoratorLight; }
        public static Color RibbonButtonPressedColour { get => colourSet.PellenexDecorator; }

        public static Color DisabledEditControlTextColour { get => colourSet.PellenexShade40; }
        public static Color DisabledEditControlBorderColour { get => colourSet.PellenexShade20; }
        public static Color DisabledEditControlBackgroundColour { get => colourSet.PellenexShade05; }

        public static Color ControlTextColour { get => colourSet.PellenexDarkestShade; }

        public static Color ControlSelectionColour { get => colourSet.PellenexDecoratorLight; }
        public static Color ControlHoverColour { get => colourSet.PellenexShade20; }
        public static Color ControlHoverBorderColour { get => colourSet.PellenexDecorator; }

        public static Color PellenexDrawingObjectColour { get => colourSet.PellenexDarkestShade;}

        public static Color ToolStripBackgroundColour { get => colourSet.PellenexShade15; }

        public static Color RibbonBackgroundColour { get => colourSet.PellenexShade05; }
        public static Color EditControlBackgroundColour { get => colourSet.PellenexLightestShade; }
        public static Color EditControlTextColour { get => colourSet.PellenexDarkestShade; }

        public static Color GroupHeaderBackgroundColour { get => colourSet.PellenexShade15; }
        public static Color GroupHeaderTextColour { get => colourSet.PellenexLightestShade; }

        public static Color TableDataBackgroundColour { get => colourSet.PellenexLightestShade; }
        public static Color TableDataAlternateBackgroundColour { get => colourSet.PellenexShade05; }
        public static Color TableDataSelectionBackgroundColour { get => colourSet.PellenexDecoratorLight; }
        public static Color TableDataSelectionTextColour { get => colourSet.PellenexDarkestShade; }

        public static Color TableHeaderBackgroundColour { get => colourSet.PellenexShade05; }
        public static Color TableHeaderTextColour { get => colourSet.PellenexDarkestShade; }

        public static Color ScrollBarBackgroundColour { get => colourSet.PellenexShade20; }
        public static Color ScrollBarButtonColour { get => colourSet.PellenexShade05; }
        public static Color ScrollBarButtonHoverColour { get => colourSet.PellenexShade10; }
        public static Color ScrollBarButtonPressedColour { get => colourSet.PellenexShade40; }

        public static Color MenuSeparatorColour { get => colourSet.PellenexShade20; }

        /// <summary>
        /// GrayColourSet does not override PellenexShade03, so this always comes from ColourSet as
        /// (247, 247, 247).
        /// </summary>
        public static Color ContainerBackgroundColour { get => colourSet.PellenexShade03; }

        public static Color WindowTitleBackgroundColour { get => colourSet.PellenexShade05; }
        public static Color WindowTitleTextColour { get => colourSet.PellenexDarkestShade; }
        public static Color WindowBorderColour { get => colourSet.PellenexShade70; }

        public static Color StatusbarBackgroundColour { get => colourSet.PellenexShade05; }
        public static Color StatusbarTextColour { get => colourSet.PellenexDarkestShade; }

        /// <summary>
        /// The background and the border share PellenexShade70 (grey 76). The indicator's two
        /// shades are the accents Decorator (59, 183, 194) and DecoratorDark (51, 188, 201).
        /// </summary>
        public static Color ProgressbarBackgroundColour { get => colourSet.PellenexShade70; }
        public static Color ProgressIndicatorColourShade1 { get => colourSet.PellenexDecorator; }
        public static Color ProgressIndicatorColourShade2 { get => colourSet.PellenexDecoratorDark; }
        public static Color ProgressBorderColour { get => colourSet.PellenexShade70; }
        public static Color ProgressAnimationColour { get => colourSet.PellenexLightestShade; }

        /// <summary>
        /// GrayColourSet does not override PellenexControlSelectionColourDark, so this amber (255,
        /// 200, 69) is the same under either palette.
        /// </summary>
        public static Color HighlightColour { get => colourSet.PellenexControlSelectionColourDark; }

        public static Color ExpanderBackgroundColour { get => colourSet.PellenexShade05; }
    }
}
