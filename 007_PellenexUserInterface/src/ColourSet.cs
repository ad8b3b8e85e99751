/*
 * Defines palettes of named, fully opaque colours. ColourSet supplies a base palette of red-tinted
 * shades, green accents and an amber selection colour. GrayColourSet overrides most of these with
 * neutral greys and teal and yellow accents. Each property is a virtual getter that builds a new
 * Color on every read, so a subclass replaces an entry just by overriding it, and any entry it
 * leaves alone falls through to the base value. PellenexColours picks one set and maps UI roles
 * onto its entries.
 */
using System.Drawing;

namespace Pellenex.UserInterface
{
    class ColourSet
    {
        public virtual Color PellenexDarkestShade { get => Color.FromArgb(255, 100, 0 , 0); }
        public virtual Color PellenexShade70 { get => Color.FromArgb(255, 176, 76, 76); }
        public virtual Color PellenexShade60 { get => Color.FromArgb(255, 202, 102, 102); }
        public virtual Color PellenexShade50 { get => Color.FromArgb(255, 214, 114, 114); }
        public virtual Color PellenexShade40 { get => Color.FromArgb(255, 253, 153, 153); }
        public virtual Color PellenexShade20 { get => Color.FromArgb(255, 255, 204, 204); }
        public virtual Color PellenexShade15 { get => Color.FromArgb(255, 255, 217, 217); }
        public virtual Color PellenexShade10 { get => Color.FromArgb(255, 255, 229, 229); }
        public virtual Color PellenexShade05 { get => Color.FromArgb(255, 255, 243, 243); }
        public virtual Color PellenexShade03 { get => Color.FromArgb(255, 247, 247, 247); }
        /// <summary>
        /// Returns the virtual PellenexShade10 rather than a fixed value, so a subclass that
        /// overrides only PellenexShade10 changes this too. GrayColourSet overrides both, and its
        /// lightest shade is white instead.
        /// </summary>
        public virtual Color PellenexLightestShade { get => PellenexShade10; }

        public virtual Color PellenexDecorator { get => Color.FromArgb(255, 0, 114, 0); }
        public virtual Color PellenexDecoratorLight { get => Color.FromArgb(255, 55, 170, 55); }

        public virtual Color PellenexDecoratorMedium { get => Color.FromArgb(255, 40, 185, 40); }

        public virtual Color PellenexDecoratorDark { get => Color.FromArgb(255, 20, 200, 20); }

        public virtual Color PellenexControlSelectionColourDark { get => Color.FromArgb(255, 255, 200, 69); }
    }
    /// <summary>
    /// Overrides every entry except PellenexShade03 (247, 247, 247) and
    /// PellenexControlSelectionColourDark (255, 200, 69), so those two come from ColourSet even
    /// when this palette is active.
    /// </summary>
    class GrayColourSet : ColourSet
    {
        public override Color PellenexDarkestShade { get => Color.FromArgb(255, 0, 0, 0); }
        public override Color PellenexShade70 { get => Color.FromArgb(255, 76, 76, 76); }
        public override Color PellenexShade60 { get => Color.FromArgb(255, 102, 102, 102); }
        public override Color PellenexShade50 { get => Color.FromArgb(255, 119, 119, 119); }
        public override Color PellenexShade40 { get => Color.FromArgb(255, 153, 153, 153); }
        public override Color PellenexShade20 { get => Color.FromArgb(255, 204, 204, 204); }
        public override Color PellenexShade15 { get => Color.FromArgb(255, 217, 217, 217); }
        public override Color PellenexShade10 { get => Color.FromArgb(255, 229, 229, 229); }
        public override Color PellenexShade05 { get => Color.FromArgb(255, 243, 243, 243); }
        public override Color PellenexLightestShade { get => Color.FromArgb(255, 255, 255, 255); }

        public override Color PellenexDecorator { get => Color.FromArgb(255, 59, 183, 194); }
        public override Color PellenexDecoratorLight { get => Color.FromArgb(255, 193, 240, 245); }
        public override Color PellenexDecoratorMedium { get => Color.FromArgb(255, 255, 209, 65); }
        public override Color PellenexDecoratorDark { get => Color.FromArgb(255, 51, 188, 201); }
    }
}
