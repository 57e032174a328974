/*
 * Exposes named ColorWif values as static properties, each built by calling
 * ColorWif.PerceptionUniformColors9x7 with a fixed pair of integer arguments, except Transparent,
 * which calls the ColorWif constructor directly. The first argument picks a group: 0 for White,
 * Black and the Gray entries, and 1 through 8 for the other named families. Within families 1 to
 * 8, the second argument runs from 1 to 5, and 3 goes to the name with no suffix.
 */
using System;

namespace Zalvevex.WIF
{
    [Serializable]
    public class Colors
    {
        /// <summary>
        /// Each getter is expression-bodied, so every read calls the factory again. Nothing is
        /// cached in this class, and any change to the factory reaches every property. White uses
        /// second argument 6, the highest in the class.
        /// </summary>
        public static ColorWif White => ColorWif.PerceptionUniformColors9x7(0, 6);

        /// <summary>
        /// Black uses second argument 0, the lowest in the class. Group 0 is the only group that
        /// reaches both 0 and 6.
        /// </summary>
        public static ColorWif Black => ColorWif.PerceptionUniformColors9x7(0, 0);

        /// <summary>
        /// Family 1 sets the pattern that families 2 to 8 repeat: 1 Darkest, 2 MediumDark, 3
        /// unsuffixed, 4 MediumBright, 5 Brightest. A new family needs the same five calls with its
        /// own first argument.
        /// </summary>
        public static ColorWif Red => ColorWif.PerceptionUniformColors9x7(1, 3);

        public static ColorWif RedMediumDark => ColorWif.PerceptionUniformColors9x7(1, 2);

        public static ColorWif RedDarkest => ColorWif.PerceptionUniformColors9x7(1, 1);

        public static ColorWif RedMediumBright => ColorWif.PerceptionUniformColors9x7(1, 4);

        public static ColorWif RedBrightest => ColorWif.PerceptionUniformColors9x7(1, 5);

        public static ColorWif Magenta => ColorWif.PerceptionUniformColors9x7(2, 3);

        public static ColorWif MagentaMediumDark => ColorWif.PerceptionUniformColors9x7(2, 2);

        public static ColorWif MagentaDarkest => ColorWif.PerceptionUniformColors9x7(2, 1);

        public static ColorWif MagentaMediumBright => ColorWif.PerceptionUniformColors9x7(2, 4);

        public static ColorWif MagentaBrightest => ColorWif.PerceptionUniformColors9x7(2, 5);

        public static ColorWif Purple => ColorWif.PerceptionUniformColors9x7(3, 3);

        public static ColorWif PurpleMediumDark => ColorWif.PerceptionUniformColors9x7(3, 2);

        public static ColorWif PurpleDarkest => ColorWif.PerceptionUniformColors9x7(3, 1);

        public static ColorWif PurpleMediumBright => ColorWif.PerceptionUniformColors9x7(3, 4);

        public static ColorWif PurpleBrightest => ColorWif.PerceptionUniformColors9x7(3, 5);

        public static ColorWif Blue => ColorWif.PerceptionUniformColors9x7(4, 3);

        public static ColorWif BlueMediumDark => ColorWif.PerceptionUniformColors9x7(4, 2);

        public static ColorWif BlueDarkest => ColorWif.PerceptionUniformColors9x7(4, 1);

        public static ColorWif BlueMediumBright => ColorWif.PerceptionUniformColors9x7(4, 4);

        public static ColorWif BlueBrightest => ColorWif.PerceptionUniformColors9x7(4, 5);

        public static ColorWif Cyan => ColorWif.PerceptionUniformColors9x7(5, 3);

        public static ColorWif CyanMediumDark => ColorWif.PerceptionUniformColors9x7(5, 2);

        public static ColorWif CyanDarkest => ColorWif.PerceptionUniformColors9x7(5, 1);

        public static ColorWif CyanMediumBright => ColorWif.PerceptionUniformColors9x7(5, 4);

        public static ColorWif CyanBrightest => ColorWif.PerceptionUniformColors9x7(5, 5);

        public static ColorWif Green => ColorWif.PerceptionUniformColors9x7(6, 3);

        public static ColorWif GreenMediumDark => ColorWif.PerceptionUniformColors9x7(6, 2);

        public static ColorWif GreenDarkest => ColorWif.PerceptionUniformColors9x7(6, 1);

        public static ColorWif GreenMediumBright => ColorWif.PerceptionUniformColors9x7(6, 4);

        public static ColorWif GreenBrightest => ColorWif.PerceptionUniformColors9x7(6, 5);

        public static ColorWif Yellow => ColorWif.PerceptionUniformColors9x7(7, 3);

        public static ColorWif YellowMediumDark => ColorWif.PerceptionUniformColors9x7(7, 2);

        public static ColorWif YellowDarkest => ColorWif.PerceptionUniformColors9x7(7, 1);

        public static ColorWif YellowMediumBright => ColorWif.PerceptionUniformColors9x7(7, 4);

        public static ColorWif YellowBrightest => ColorWif.PerceptionUniformColors9x7(7, 5);

        /// <summary>
        /// Orange uses group 8, the highest first argument here, so groups 0 through 8 make nine
        /// groups in all.
        /// </summary>
        public static ColorWif Orange => ColorWif.PerceptionUniformColors9x7(8, 3);

        public static ColorWif OrangeMediumDark => ColorWif.PerceptionUniformColors9x7(8, 2);

        public static ColorWif OrangeDarkest => ColorWif.PerceptionUniformColors9x7(8, 1);

        public static ColorWif OrangeMediumBright => ColorWif.PerceptionUniformColors9x7(8, 4);

        public static ColorWif OrangeBrightest => ColorWif.PerceptionUniformColors9x7(8, 5);

        /// <summary>
        /// The Gray entries reuse group 0 with second arguments 5 down to 1. Together with White
        /// (6) and Black (0), group 0 covers all seven values from 0 to 6.
        /// </summary>
        public static ColorWif GrayBrightest => ColorWif.PerceptionUniformColors9x7(0, 5);

        public static ColorWif GrayMediumBright => ColorWif.PerceptionUniformColors9x7(0, 4);

        public static ColorWif Gray => ColorWif.PerceptionUniformColors9x7(0, 3);

        public static ColorWif GrayMediumDark => ColorWif.PerceptionUniformColors9x7(0, 2);

        public static ColorWif GrayDarkest => ColorWif.PerceptionUniformColors9x7(0, 1);

        /// <summary>
        /// Transparent alone bypasses the factory and passes four literal values straight to the
        /// ColorWif constructor. Their meaning and order are set by that constructor.
        /// </summary>
        public static ColorWif Transparent => new ColorWif(0, 255, 255, 255);
    }
}
