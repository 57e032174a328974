using System;
using System.Drawing;

namespace Zalvevex.WIF
{
    /// <summary>
    /// An ARGB colour that does not depend on System.Drawing.
    /// </summary>
    [Serializable]
    public class ColorWif
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public enum HuesEnum { Gray = 0, Red = 1, Magenta = 2, Purple = 3, Blue = 4, Cyan = 5, Green = 6, Yellow = 7, Orange = 8 }

        public enum BrightnessEnum { Black = 0, Darkest = 1, MediumDark = 2, Medium = 3, MediumBright = 4, Brightest = 5, White = 6 }

        /// <summary>
        /// Hue of each row of the 9x7 palette in degrees; row 0 is grey and has none.
        /// </summary>
        static readonly float[] HueDegrees = { 0, 0, 300, 270, 240, 180, 120, 60, 30 };

        public ColorWif(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static ColorWif FromArgb(byte a, byte r, byte g, byte b)
        {
            return new ColorWif(a, r, g, b);
        }

        public static ColorWif FromRgb(byte r, byte g, byte b)
        {
            return new ColorWif(255, r, g, b);
        }

        public static ColorWif FromU32(uint argb)
        {
            return new ColorWif((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public uint ToU32()
        {
            return ColorSpaces.ToArgb(this);
        }

        public int ToArgb()
        {
            return unchecked((int)ToU32());
        }

        public Color ToSystemDrawingColor()
        {
            return Color.FromArgb(A, R, G, B);
        }

        /// <summary>
        /// Row hueI (see HuesEnum) and column brightnessI (see BrightnessEnum) of the palette. The
        /// lightness steps evenly from 0 in column 0 to 1 in column 6, so each row runs from black
        /// to white; the grey row has no saturation, the others are fully saturated.
        /// </summary>
        public static ColorWif PerceptionUniformColors9x7(int hueI, int brightnessI)
        {
            float saturation = (hueI == 0) ? 0f : 1f;
            return ColorSpaces.Hsl2Rgb(HueDegrees[hueI] / 360f, saturation, brightnessI / 6f);
        }
    }
}
