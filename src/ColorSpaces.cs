/*
 * Converts colors between packed 32-bit ARGB values and HSL, HSV and RGB forms, blends colors and
 * plain numbers, and builds lookup tables that map integer sample values to weights or colors. The
 * HSV conversion feeds the two lazily built static tables: RainbowColorsLookupTable calls Hsv2Rgb
 * for each entry, and RainbowPensLookupTable reads that property, so the pen table is always built
 * from the color table. BuiltLutHump takes its ramps from the five-argument Interpolate. The
 * banded LUT builders fill consecutive index ranges with colors from
 * ColorWif.PerceptionUniformColors9x7, and each band starts one index after the previous one ends.
 * The 65536-entry tables store a signed 16-bit value at index value + 32768, while the 4096-entry
 * tables are indexed from 0. The two cached arrays are the only state the methods share.
 */
#region

using System;
using log4net;
using Microsoft.VisualBasic.CompilerServices;

#endregion

namespace Zalvevex.WIF
{
    public static class ColorSpaces
    {
        #region colors2u8D2

        /// <summary>
        /// Evaluates to 171, one entry for each integer hue step from 170 down to 0 used by the
        /// rainbow tables.
        /// </summary>
        public const int RAINBOW_COLORS_LOOKUP_TABLE_LENGTH = 170 - 0 + 1;

        /// <summary>
        /// Packs alpha, red, green and blue into the top, second, third and low bytes; A=255, R=16,
        /// G=32, B=48 gives 0xFF102030.
        /// </summary>
        public static uint ToArgb(ColorWif col)
        {
            // The shifts are done in int, so an alpha of 128 or more makes the sum negative; in an
            // unchecked context the cast to uint keeps those bits, so alpha still lands in the top
            // byte.
            return (uint) ((col.A << 24) + (col.R << 16) + (col.G << 8) + col.B);
        }

        /// <summary>
        /// Same byte layout as the ColorWif overload, taking the four channels as separate bytes.
        /// </summary>
        public static uint ToArgb(byte a, byte r, byte g, byte b)
        {
            return (uint) ((a << 24) + (r << 16) + (g << 8) + b);
        }

        /// <summary>
        /// The constant fills the alpha byte with 0xFF, so the result is always opaque; r=1, g=2,
        /// b=3 gives 0xFF010203.
        /// </summary>
        public static uint ToArgb(byte r, byte g, byte b)
        {
            return (uint) (0xff000000 + (r << 16) + (g << 8) + b);
        }

        /// <summary>
        ///     Create a ColorWif based on the HSL-values provided. Hue is between 0 and
        ///     1. A common way to get this value is to divide degrees by 360.
        /// </summary>
        public static ColorWif Hsl2Rgb(float h, float s, float l)
        {
            // Each channel is computed in the 0..1 range, scaled by 255 and rounded with
            // Math.Round, which rounds halves to the even integer.
            int r, g, b;
            if (s == 0)
            {
                // Zero saturation is a gray: all three channels equal lightness times 255, so
                // l=0.5 gives 127.5, which rounds to 128.
                r = (int) Math.Round((l*255.0f));
                g = (int) Math.Round((l*255.0f));
                b = (int) Math.Round((l*255.0f));
            }
            else
            {
                float v2;
                // v2 is the upper bound of the channel range and v1 below is the lower bound; the
                // two formulas agree at l=0.5, where both give 0.5 + s/2, so there is no jump
                // between the branches.
                if (l < 0.5)
                {
                    v2 = (l*(1 + s));
                }
                else
                {
                    v2 = (l + s - s*l);
                }

                // Mirrors v2 around l, so the midpoint of v1 and v2 always equals the lightness.
                float v1 = 2*l - v2;

                // A hue just above 1 is wrapped back once here; the per-channel offsets added
                // below are wrapped again inside Hue2Rgb.
                if (h > 1)
                {
                    h--;
                }

                // Red reads the hue curve a third of a turn ahead and blue a third behind, so the
                // three channels sample one curve 120 degrees apart. Worked case h=0, s=1, l=0.5:
                // v2=1 and v1=0; red gets Hue2Rgb at 1/3, which returns v2; green at 0 returns v1;
                // blue at -1/3 wraps to 2/3 and returns v1. The result is (255, 0, 0).
                var valueR = 255*Hue2Rgb(v1, v2, h + ((1.0f/3.0f)));
                var valueG = 255*Hue2Rgb(v1, v2, h);
                var valueB = 255*Hue2Rgb(v1, v2, h - ((1.0f/3.0f)));

                r = (int) Math.Round((valueR));
                g = (int) Math.Round((valueG));
                b = (int) Math.Round((valueB));
            }

            // The byte casts keep the low eight bits; with h, s and l in 0..1, each channel
            // already lies in 0..255.
            return ColorWif.FromRgb((byte) r, (byte) g, (byte) (b));
        }

        /// <summary>
        /// Returns one channel's value for hue position vH, as a piecewise curve between the lower
        /// bound v1 and the upper bound v2.
        /// </summary>
        private static float Hue2Rgb(float v1, float v2, float vH)
        {
            // Moves vH back into 0..1 by at most one turn in each direction, which covers the plus
            // or minus one third offsets that Hsl2Rgb applies.
            if (vH < 0)
            {
                vH += 1;
            }

            if (vH > 1)
            {
                vH -= 1;
            }

            // First sixth of the turn: the value rises linearly from v1 at vH=0 to v2 at vH=1/6.
            if ((6*vH) < 1)
            {
                return (float) (v1 + (v2 - v1)*6*vH);
            }

            // From 1/6 up to 1/2 the channel stays at its maximum, v2.
            if ((2*vH) < 1)
            {
                return (v2);
            }

            // From 1/2 to 2/3 the value falls linearly back to v1; at vH=1/2 the factor (2/3 -
            // 1/2)*6 is 1, so this part joins the flat part without a jump.
            if ((3*vH) < 2)
            {
                return (float) (v1 + (v2 - v1)*((2.0f/3.0f) - vH)*6);
            }

            // The last third of the turn holds the channel at its minimum.
            return (v1);
        }

        /// <summary>
        ///     Converts a ColorWif to its Hsl-values. Outputed parameters h, s and l
        ///     are set to values between 0 and 1.
        ///     A common way to get Hue in terms of degrees, use ( value * 360 )
        /// </summary>
        public static void Rgb2Hsl(ColorWif clr, out float h, out float s, out float l)
        {
            // Normalize
            var fr = clr.R/255.0f;
            // Channels are mapped from 0..255 onto 0..1 before any of the min, max and hue
            // arithmetic.
            var fg = clr.G/255.0f;
            var fb = clr.B/255.0f;

            float f_min, f_max, delta;

            // f_min and f_max come from MathUtils over the three normalized channels; their
            // difference, delta, is the chroma, and their mean is the lightness.
            f_min = MathUtils.Min(fr, fg, fb);
            f_max = MathUtils.Max(fr, fg, fb);
            delta = f_max - f_min;
            l = (f_max + f_min)/2.0f;

            // Equal channels give equal floats, so a gray has delta of exactly 0; it has no
            // defined hue, so hue and saturation are set to 0 and only lightness carries
            // information.
            if (delta == 0.0)
            {
                h = 0.0f;
                s = 0.0f;
            }
            else
            {
                // The saturation divisor depends on which half of the lightness range the color is
                // in, which keeps s within 0..1 for both dark and light colors.
                if (l < 0.5)
                {
                    s = delta/(f_max + f_min);
                }
                else
                {
                    s = delta/(2.0f - f_max - f_min);
                }

                // Each d value measures how far that channel is from the maximum, scaled so the
                // differences below turn into a hue fraction within the dominant channel's sector.
                var dr = (((f_max - fr)/6.0f) + (delta/2.0f))/delta;
                var dg = (((f_max - fg)/6.0f) + (delta/2.0f))/delta;
                var db = (((f_max - fb)/6.0f) + (delta/2.0f))/delta;

                // The dominant channel picks the base hue: 0 for red, 1/3 for green, 2/3 for blue.
                // Red is tested first, so ties go to red and then to green. Worked case pure green
                // (0,255,0): delta=1, l=0.5, s=1; dr=db=2/3 and dg=1/2, so the green branch gives
                // h = 1/3 + 2/3 - 2/3 = 1/3, that is 120 degrees.
                if (fr == f_max)
                {
                    h = db - dg;
                }
                else if (fg == f_max)
                {
                    h = (1.0f/3.0f) + dr - db;
                }
                else
                {
                    h = (2.0f/3.0f) + dg - dr;
                }
                // When red is the maximum and blue exceeds green, db is smaller than dg and h
                // comes out negative, so one full turn is added.
                if (h < 0)
                {
                    h = h + 1;
                }
                // Keeps h at most 1 after the sector offset.
                if (h > 1)
                {
                    h = h - 1;
                }
            }
        }

        /// <summary>
        /// Runs the float conversion and widens each result, so the double outputs carry only float
        /// precision.
        /// </summary>
        public static void Rgb2Hsl(ColorWif clr, out double h, out double s, out double l)
        {
            float hh, ss, ll;
            Rgb2Hsl(clr, out hh, out ss, out ll);
            h = hh;
            s = ss;
            l = ll;
        }

        /// <summary>
        ///     This is used to convert HSV (the hardware space) into RGB (for the human visual system).
        /// </summary>
        public static int[] Hsv2Rgb(int hue0to255, int saturation0to255, int value0to255)
        {
            // h is in degrees and s and v are fractions in 0..1. The results are scaled back by
            // 255 with Convert.ToInt32, which rounds halves to even.
            double h, s, v;

            double r = 0;
            double g = 0;
            double b = 0;

            // Maps 0..255 onto 0..360 degrees. The modulo turns hue 255 (exactly 360) into 0, so
            // hues 0 and 255 give the same color. C# % keeps the sign of the dividend, so a
            // negative hue gives a negative h.
            h = ((hue0to255/255.0d)*360.0d)%360.0d;
            s = saturation0to255/255.0d;
            v = value0to255/255.0;

            // Zero saturation gives gray channels that all equal v.
            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                // hTemp counts 60-degree sectors, hIndex is the sector number and f the fraction
                // within it. For inputs 0..254, hIndex is 0..5. A negative hue gives a negative
                // hIndex, no case below matches, and the channels stay at 0.
                var hTemp = h/60.0d;
                var hIndex = Convert.ToInt32(Math.Floor(hTemp));
                double f = hTemp - hIndex;

                // p is the lowest channel, q falls from v to p across a sector, and t rises from p
                // to v; each case gives v to the sector's dominant channel and fills the other two
                // with p and one ramp.
                var p = v*(1d - s);
                var q = v*(1d - s*f);
                var t = v*(1d - s*(1 - f));

                // Worked case hue 0, saturation 255, value 255: h=0, hIndex=0 and f=0, so p=0, q=1
                // and t=0; case 0 gives (1, 0, 0), which is scaled to (255, 0, 0).
                switch (hIndex)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;

                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;

                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;

                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;

                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;

                    case 5:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }
                // we need to normalize
            return new[]
            {
                Convert.ToInt32(r*255.0d),
                Convert.ToInt32(g*255.0d),
                Convert.ToInt32(b*255.0d)
            };
        }

        /// <summary>
        /// Precomputes colors for hues 0..254 at a fixed saturation and value, so entry i equals
        /// Hsv2Rgb(i, saturation, value) with alpha 255.
        /// </summary>
        public static ColorWif[] Hsv2RgbLookupTable(int saturation, int value)
        {
            // The table has 255 entries and leaves out hue 255, which the modulo in Hsv2Rgb would
            // turn back into hue 0.
            var result = new ColorWif[254 - 0 + 1];
            for (var i = 0; i <= 254; i++)
            {
                var rgb = Hsv2Rgb(i, saturation, value);
                // The byte casts keep the low eight bits; for saturation and value in 0..255,
                // Hsv2Rgb's channels already fit.
                result[i] = ColorWif.FromArgb(255, (byte) rgb[0], (byte) rgb[1], (byte) rgb[2]);
            }
            return result;
        }

        /// <summary>
        /// This is used to convert (for example, from color-meter sensors) between RGB and HSV.
        /// </summary>
        public static int[] Rgb2Hsv(int red, int green, int blue)
        {
            // normalize to 0..1
            decimal v2, v3, C;
            // Equal input channels give equal decimal quotients, so the R == v3 and G == v3 tests
            // below pick out the maximum channel exactly.
            decimal R = red/255m;
            decimal G = green/255m;
            decimal B = blue/255m;
            // v2 is the minimum and v3 the maximum, which is also the value V; C, their
            // difference, is the chroma.
            v2 = Math.Min(Math.Min(R, G), B);
            v3 = Math.Max(Math.Max(R, G), B);
            decimal V = v3;
            C = v3 - v2;

            decimal hdash, H;
            decimal S;

            // Black (v3 of zero) and grays (C of zero) have no defined hue, so both get S and H of
            // 0; the v3 test also keeps S = C / v3 from dividing by zero.
            if ((v3 == 0) || (C == 0))
            {
                S = 0m;
                H = 0m;
            }
            else
            {
                S = C/v3;
                // hdash is the hue in 60-degree units. The offset 0, 2 or 4 selects the red, green
                // or blue sector, and the channel difference over C places the color within it.
                // Red is tested first, so ties for the maximum go to red and then to green.
                if (R == v3)
                {
                    hdash = (G - B)/C;
                }
                else if (G == v3)
                {
                    hdash = 2 + (B - R)/C;
                }
                else
                {
                    hdash = 4 + (R - G)/C;
                }

                // Worked case pure blue (0,0,255): v3=1, C=1 and S=1; the blue branch gives
                // hdash=4 and H=240 degrees. The return scales this to 240/360*255, which rounds
                // to 170, with S and V both 255.
                H = hdash;
                H *= 60;
                // In the red sector hdash is negative when blue exceeds green, so a full turn is
                // added to keep H within 0..360.
                if (H < 0)
                {
                    H += 360;
                }
            }

            // resize back
            return new[]
            {
                Convert.ToInt32(H/360m*255m),
                Convert.ToInt32(S*255),
                Convert.ToInt32(V*255m)
            };
        }

        /// <summary>
        /// Returns 47 pairs, each a color from ColorWif.PerceptionUniformColors9x7 together with
        /// its name.
        /// </summary>
        public static Tuple<ColorWif, string>[] PerceptionUniformColorsAll()
        {
            // 8 hues times 5 brightness levels, plus 7 entries for hue 0.
            var returns = new Tuple<ColorWif, string>[8*5 + 7];
            for (var hue = 1; hue <= 8; hue++)
            {
                for (var brightness = 1; brightness <= 5; brightness++)
                {
                    // Index (hue - 1) * 5 + (brightness - 1) lays the grid out hue by hue; hue 3
                    // with brightness 2 goes to slot 11, and hue 8 with brightness 5 fills slot
                    // 39, the last grid slot.
                    returns[(hue - 1)*5 + (brightness - 1)] = new Tuple<ColorWif, string>(ColorWif.PerceptionUniformColors9x7(hue, brightness), PerceptionUniformColors9x7Name(hue, brightness));
                }
            }
            // Hue 0 takes brightness 0 through 6 and fills slots 40 to 46, so the array has no
            // gaps.
            for (var brightess = 0; brightess <= 6; brightess++)
            {
                returns[40 + brightess] = new Tuple<ColorWif, string>(ColorWif.PerceptionUniformColors9x7(0, brightess), PerceptionUniformColors9x7Name(0, brightess));
            }
            return returns;
        }

        public static string PerceptionUniformColors9x7Name(int hueI, int brightnessI)
        {
            // Each index is cast to its enum and the two enum strings are joined with a space; an
            // index with no matching enum member prints as its number, as enum ToString does.
            return ((ColorWif.HuesEnum) hueI) + " " + ((ColorWif.BrightnessEnum) brightnessI);
        }

        /// <summary>
        /// Color interpolation
        /// </summary>
        public static ColorWif Interpolate(ColorWif color0, ColorWif color1, double fraction)
        {
            // The fraction becomes 16.16 fixed point, with 65536 meaning a whole step, so each
            // channel is blended with one integer multiply and one shift.
            var intFraction = (int) (65536d*fraction);

            // Each channel is color0 plus the difference times intFraction, shifted right by 16.
            // The shift floors, so fraction 0.5 from R=0 to R=255 gives 255*32768 >> 16 = 127. For
            // a fraction in 0..1, each channel stays between its two endpoints.
            return ColorWif.FromArgb(
                (byte) (color0.A + (((color1.A - color0.A)*intFraction) >> 16)),
                (byte) (color0.R + (((color1.R - color0.R)*intFraction) >> 16)),
                (byte) (color0.G + (((color1.G - color0.G)*intFraction) >> 16)),
                (byte) (color0.B + (((color1.B - color0.B)*intFraction) >> 16)));
        }

        /// <summary>
        /// Blends two packed ARGB values channel by channel with the same 16.16 fixed-point
        /// fraction. It adds 0x8000 before the shift, so results round to nearest instead of
        /// flooring.
        /// </summary>
        public static uint Interpolate(uint color0, uint color1, double fraction)
        {
            var intFraction = (int) (65536d*fraction);
            // A uint right shift is logical, so alpha needs no mask; the other channels are masked
            // down to their byte.
            uint a0 = color0 >> 24;
            uint r0 = (color0 >> 16) & 0xFF;
            uint g0 = (color0 >> 8) & 0xFF;
            uint b0 = (color0 >> 0) & 0xFF;

            uint a1 = color1 >> 24;
            uint r1 = (color1 >> 16) & 0xFF;
            uint g1 = (color1 >> 8) & 0xFF;
            uint b1 = (color1 >> 0) & 0xFF;

            // r1 - r0 wraps in uint when r1 < r0. The ulong and long casts keep that value, the
            // multiply is done in long, and the int cast keeps the low 32 bits, which equal the
            // signed product. Worked case r0=255, r1=0, fraction 0.5: the low bits are -255*32768;
            // adding 0x8000 gives -8323072 and the shift gives -127. The byte cast makes that 129,
            // and 255 + 129 = 384 wraps to 128. Going from 0 to 255 gives (8355840 + 32768) >> 16
            // = 128 as well.
            var r = (uint) (byte) (r0 + (byte) (((int) ((long) (ulong) (r1 - r0)*intFraction) + 0x8000) >> 16));
            var g = (uint) (byte) (g0 + (byte) (((int) ((long) (ulong) (g1 - g0)*intFraction) + 0x8000) >> 16));
            var b = (uint) (byte) (b0 + (byte) (((int) ((long) (ulong) (b1 - b0)*intFraction) + 0x8000) >> 16));
            var a = (uint) (byte) (a0 + (byte) (((int) ((long) (ulong) (a1 - a0)*intFraction) + 0x8000) >> 16));

            // Puts the channels back in A, R, G, B byte order, the same layout that ToArgb
            // produces.
            return (a << 24) | (r << 16) | (g << 8) | (b);
        }

        /// <summary>
        /// Linear interpolation by position: y is a point between x and z, u is the value at x and
        /// v the value at z. k = (z - y)/(z - x) is 1 at y=x and 0 at y=z, so x=0, y=25, z=100,
        /// u=0, v=1 gives k=0.75 and a result of 0.25.
        /// </summary>
        public static double Interpolate(double x, double y, double z, double u, double v)
        {
            // When x and z are within 0.000001, the span has no usable width, so the midpoint of u
            // and v is returned instead of dividing by nearly zero.
            if (Math.Abs(z - x) < 0.000001d)
            {
                return (u + v)/2d;
            }
            // y outside x..z is not clamped: k leaves 0..1 and the result extrapolates.
            var k = (z - y)/(z - x);
            return k*u + (1d - k)*v;
        }

        /// <summary>
        /// Builds a LUT that is positive from lut(below00) to lut(above00)
        /// </summary>
        /// <param name="below00">Full LUT ~ 1/3 range</param>
        /// <param name="below05">Increase to half range</param>
        /// <param name="below10">Increase to full range</param>
        /// <param name="above10">Full</param>
        /// <param name="above05">Decrease to half range</param>
        /// <param name="above00">Decrease to full LUT ~ 1/3 range</param>
        public static int[] BuiltLutHump(int below00,
                                         int below05,
                                         int below10,
                                         int above10,
                                         int above05,
                                         int above00,
                                         int maxLutVal)
        {
            // After the decrement, the plateau value 1 + maxLutVal equals the maxLutVal the caller
            // passed, and with ordered thresholds every entry lies between 1 and that value.
            maxLutVal -= 1;
            // One entry per signed 16-bit value, stored at i + 32768, so index 0 holds -32768 and
            // index 65535 holds 32767.
            var returns = new int[65535 - 0 + 1];
            // The branches are tested in order, so the thresholds form a rise, a plateau and a
            // fall only when below00 <= below05 <= below10 <= above10 <= above05 <= above00; with
            // any other order an earlier branch takes the value.
            for (var i = -32768; i <= 32767; i++)
            {
                // At or below below00 the entry is the minimum, 1.
                if (i <= below00)
                {
                    returns[i + 32768] = 1; //1=minimum
                }
                else if (i < below05)
                {
                    // First ramp: the weight goes from 0 at below00 to 0.5 at below05. Worked case
                    // below00=0, below05=100, maxLutVal passed as 101 (100 after the decrement):
                    // i=50 gives weight 0.25, so the entry is 1 + 100*0.25 = 26.
                    var value6 = 1d + maxLutVal*Interpolate(below00, i, below05, 0d, 0.5d);
                    // Adds or subtracts 0.5 before the int truncation, which rounds halves away
                    // from zero.
                    returns[i + 32768] = (int) (value6 >= 0d ? value6 + 0.5d : value6 - 0.5d);
                }
                else if (i < below10)
                {
                    // Second ramp: the weight goes from 0.5 at below05 to 1 at below10.
                    var value6 = 1d + maxLutVal*Interpolate(below05, i, below10, 0.5d, 1d);
                    returns[i + 32768] = (int) (value6 >= 0d ? value6 + 0.5d : value6 - 0.5d);
                }
                else if (i <= above10)
                {
                    // Plateau from below10 through above10, at the full value.
                    returns[i + 32768] = 1 + maxLutVal;
                }
                else if (i < above05)
                {
                    // The falling ramps mirror the rising ones: the weight goes from 1 down to 0.5
                    // between above10 and above05, then from 0.5 down to 0 before above00.
                    var value6 = 1d + maxLutVal*Interpolate(above10, i, above05, 1d, 0.5d);
                    returns[i + 32768] = (int) (value6 >= 0d ? value6 + 0.5d : value6 - 0.5d);
                }
                else if (i < above00)
                {
                    var value6 = 1d + maxLutVal*Interpolate(above05, i, above00, 0.5d, 0d);
                    returns[i + 32768] = (int) (value6 >= 0d ? value6 + 0.5d : value6 - 0.5d);
                }
                else
                {
                    // At or above above00 the entry goes back to 1.
                    returns[i + 32768] = 1;
                }
            }
            return returns;
        }

        /// <summary>
        /// Builds a RGBA LUT that is highly saturated (using pixel values from 0..4096*1.x
        /// </summary>
        /// <param name="below00">Full LUT ~ 1/3 range</param>
        /// <param name="below05">Increase to half range</param>
        /// <param name="below10">Increase to full range</param>
        /// <param name="above10">Full</param>
        /// <param name="above05">Decrease to half range</param>
        /// <param name="above00">Decrease to full LUT ~ 1/3 range</param>
        public static int[] BuiltLutHumpRgba(int below00,
                                             int below05,
                                             int below10,
                                             int above10,
                                             int above05,
                                             int above00)
        {
            // One packed color per value 0..4095, chosen from seven fixed
            // ColorWif.PerceptionUniformColors9x7 entries by the threshold band the value falls
            // in.
            var returns = new int[4095 - 0 + 1];
            for (var i = 0; i <= 4095; i++)
            {
                // All comparisons are strict, so a value equal to a threshold falls in the band
                // above it; with ascending thresholds the bands run from hue 4 through hue 0 to
                // hue 6.
                if (i < below00)
                {
                    returns[i] = ColorWif.PerceptionUniformColors9x7(4, 1).ToArgb();
                }
                else if (i < below05)
                {
                    returns[i] = ColorWif.PerceptionUniformColors9x7(4, 2).ToArgb();
                }
                else if (i < below10)
                {
                    returns[i] = ColorWif.PerceptionUniformColors9x7(4, 3).ToArgb();
                }
                else if (i < above10)
                {
                    // The middle band, from below10 up to above10, uses hue 0 at brightness 4. The
                    // bands on either side step down through brightness 3, 2 and 1 going outward,
                    // with hue 4 below and hue 6 above.
                    returns[i] = ColorWif.PerceptionUniformColors9x7(0, 4).ToArgb();
                }
                else if (i < above05)
                {
                    returns[i] = ColorWif.PerceptionUniformColors9x7(6, 3).ToArgb();
                }
                else if (i < above00)
                {
                    returns[i] = ColorWif.PerceptionUniformColors9x7(6, 2).ToArgb();
                }
                else
                {
                    returns[i] = ColorWif.PerceptionUniformColors9x7(6, 1).ToArgb();
                }
            }
            return returns;
        }


        /// <summary>
        /// Builds the reverse rainbow table, then darkens every entry by the same factor and forces
        /// full alpha.
        /// </summary>
        public static uint[] BuiltLutArgbRainbowOddReverseScaled(int minus1000HuAsCT,
                                                                 int delta100HuAsCt,
                                                                 double dimColorsFactor0to1)
        {
            // The 65536-entry base table comes from BuiltLutArgbRainbowOddReverse with the same
            // two arguments, so the scaled table has the same bands.
            var returns = BuiltLutArgbRainbowOddReverse(minus1000HuAsCT, delta100HuAsCt);
            var returns2 = new uint[returns.Length];
            for (var i = 0; i < returns.Length; i++)
            {
                // The alpha byte is masked off before the color is rebuilt, so only the three
                // color channels are scaled.
                var returnsColor = ColorWif.FromU32(returns[i]&0x00ffffff);
                // Each channel is multiplied by the factor and truncated by the byte cast; with
                // factor 0.5, a channel of 255 becomes 127. Factors in 0..1 can only darken the
                // channels.
                returnsColor = ColorWif.FromRgb((byte) (returnsColor.R*dimColorsFactor0to1),
                                                (byte) (returnsColor.G*dimColorsFactor0to1),
                                                (byte) (returnsColor.B*dimColorsFactor0to1));
                // Alpha is forced to 0xFF whatever FromRgb or ToU32 put in the top byte.
                returns2[i] = (returnsColor.ToU32()&0x00ffffffU | 0xff000000U);
            }

            return returns2;
        }


        /// <summary>
        /// Building a LUT with 100K resolution that is highly saturated with a 'rainbow'
        /// color scheme, low significance has low intensity 'odd' colors, high siginificance
        /// have high intensity 'odd' colors (i.e., an odd/reverse coloring- note that because the
        /// HU scale is higher with low intensity values, the noise dominated areas that are 
        /// already blue red, get even moreso!)
        /// </summary>
        public static uint[] BuiltLutArgbRainbowOddReverse(int minus1000HuAsCT, int delta100HuAsCt)
        {
            // 65536 entries, addressed as value + 32768 for signed 16-bit inputs.
            var returns = new uint[65535 - 0 + 1];

            var i = 0;
            // The first band covers index 0 through minus1000HuAsCT + 4*delta100HuAsCt - 1 +
            // 32768. This end is not clamped, so it must stay between -1 and 65535 for the writes
            // to stay inside the array.
            int loopTo = minus1000HuAsCT + 4*delta100HuAsCt - 1 + 32768;
            for (; i <= loopTo; i++)
            {
                returns[i] = ColorWif.PerceptionUniformColors9x7(0, 0).ToU32();
            }

            // Every later band follows the same pattern. It starts one past the previous end,
            // moves the end forward by its width, and clamps both to the last index, so a band of
            // width w covers w entries. Once the end reaches the last index, each remaining band
            // rewrites only that final entry.
            int indx = Math.Min(loopTo + 1, returns.Length - 1);
            // The hue 4 bands, brightness 1 to 5, are each delta100HuAsCt wide. Worked case
            // minus1000HuAsCT=0, delta100HuAsCt=100: the first band ends at 33167, and this band
            // covers 33168..33267.
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 5).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            // Widths use integer division, so delta100HuAsCt/4 is 25 for both 100 and 101. Hues 3,
            // 2, 1 and 8 each get five bands of this width.
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                // From hue 3 on, the brightness direction alternates from hue to hue: 5 down to 1
                // here, up for hue 2, down for hue 1, up for hue 8, down for hue 7, up for hue 6,
                // down for hue 5 and up for hue 0. The plain rainbow table runs every hue upward.
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 5).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 5).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 5).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 5).ToU32();
            }

            // The hue 7 bands are each half of delta100HuAsCt wide.
            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 5).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 5).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            // Evaluated as (delta100HuAsCt/2)*3, so 100 gives 150 and 101 also gives 150.
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 5).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            // The hue 0 bands are each twice delta100HuAsCt wide. With delta 100, the 45 bands
            // after the first color span 5*100 + 20*25 + 5*50 + 5*100 + 5*150 + 5*200 = 3500
            // indices, ending at 36667 in the example above.
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 1).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 2).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 3).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 4).ToU32();
            }

            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, returns.Length - 1);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 5).ToU32();
            }

            // The final band fills everything up to the last index with hue 0, brightness 6. indx
            // never passes the last index, so this loop always runs and the final entry always
            // ends with this color. With delta100HuAsCt of 0, every middle band is empty and only
            // the first and last colors appear.
            indx = Math.Min(loopTo + 1, returns.Length - 1);
            loopTo = returns.Length - 1;
            for (int j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 6).ToU32();
            }

            return returns;
        }

        /// <summary>
        /// Uses the same banding scheme as BuiltLutArgbRainbowOddReverse, but over 4096 entries
        /// indexed directly by value, storing int values from ToArgb, with every hue's brightness
        /// running upward from 1 to 5.
        /// </summary>
        public static int[] BuiltLutArgbRainbow(int minus1000HuAsCT, int delta100HuAsCt)
        {
            // Band ends are clamped to 4095, the last index.
            var returns = new int[4095 - 0 + 1];


            var i = 0;
            // No 32768 offset here: the first color fills 0 through minus1000HuAsCT +
            // 4*delta100HuAsCt - 1, and this end is not clamped, so it must stay within -1..4095.
            // With minus1000HuAsCT=0 and delta100HuAsCt=100 the first band covers 0..399, and the
            // hue 4 bands start at 400.
            int loopTo = minus1000HuAsCT + 4*delta100HuAsCt - 1;
            for (; i <= loopTo; i++)
            {
                returns[i] = ColorWif.PerceptionUniformColors9x7(0, 0).ToArgb();
            }

            // Each following band starts one past the previous end and is clamped as in the
            // reverse table. The widths for the hue groups are, in turn, delta, delta/4, delta/2,
            // delta, (delta/2)*3 and delta*2.
            var indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(4, 5).ToArgb();
            }

            // Hues 3, 2, 1 and 8 use quarter-width bands, each running brightness 1 to 5.
            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt / 4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt / 4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt / 4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(3, 5).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(2, 5).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(1, 5).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/4;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(8, 5).ToArgb();
            }

            // The hue 7 bands are half-width.
            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(7, 5).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(6, 5).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            // (delta100HuAsCt/2)*3 wide, with the remainder dropped at the halving step.
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt/2*3;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(5, 5).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            // The hue 0 bands are each twice delta100HuAsCt wide.
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 1).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 2).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 3).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 4).ToArgb();
            }

            indx = Math.Min(loopTo + 1, 4095);
            loopTo += delta100HuAsCt*2;
            loopTo = Math.Min(loopTo, 4095);
            for (var j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 5).ToArgb();
            }

            // Whatever remains up to 4095 takes hue 0, brightness 6, so the last entry always ends
            // with this color.
            indx = Math.Min(loopTo + 1, 4095);
            loopTo = 4095;
            for (int j = indx; j <= loopTo; j++)
            {
                returns[j] = ColorWif.PerceptionUniformColors9x7(0, 6).ToArgb();
            }

            return returns;
        }


        /// <summary>
        /// Filled on the first read of RainbowColorsLookupTable and kept for the life of the
        /// process.
        /// </summary>
        private static ColorWif[] _rainbowColorsLookupTable;

        /// <summary>
        /// Returns the same array on every read, so a caller that writes into it changes the colors
        /// all later callers see. Entry i holds Hsv2Rgb(170 - i, 255, 255) as an opaque color.
        /// </summary>
        public static ColorWif[] RainbowColorsLookupTable
        {
            get
            {
                // Built once on the first read; later reads skip the loop and return the stored
                // array.
                if (_rainbowColorsLookupTable == null)
                {
                    _rainbowColorsLookupTable = new ColorWif[RAINBOW_COLORS_LOOKUP_TABLE_LENGTH];
                    for (int i = 0; i < RAINBOW_COLORS_LOOKUP_TABLE_LENGTH; i++)
                    {
                        // Hue falls as i rises. At i=0, hue 170 maps to about 240 degrees in
                        // Hsv2Rgb and gives (0, 0, 255). At i=170, hue 0 gives (255, 0, 0). The
                        // table therefore runs from blue to red.
                        var vv =  ColorSpaces.Hsv2Rgb(170 - i, 255, 255);
                        _rainbowColorsLookupTable[i] = ColorWif.FromArgb(255, (byte) vv[0] , (byte) vv[1], (byte) vv[2] );
                    }
                }
                return _rainbowColorsLookupTable;
            }
        }

        /// <summary>
        /// Pen cache, built on its first read in the same way as the color cache.
        /// </summary>
        private static PenWif[] _rainbowPensLookupTable;

        /// <summary>
        /// Entry i is a PenWif made from RainbowColorsLookupTable[i] with the arguments 1 and a
        /// solid dash style; reading this property also builds the color table if it does not exist
        /// yet.
        /// </summary>
        public static PenWif[] RainbowPensLookupTable
        {
            get
            {
                if (_rainbowPensLookupTable == null)
                {
                    _rainbowPensLookupTable = new PenWif[RAINBOW_COLORS_LOOKUP_TABLE_LENGTH];
                    // Sized to RAINBOW_COLORS_LOOKUP_TABLE_LENGTH, so pen entries and color
                    // entries match one to one.
                    for (var i = 0; i < _rainbowPensLookupTable.Length; i++)
                    {
                        _rainbowPensLookupTable[i] = new PenWif(RainbowColorsLookupTable[i], 1, PenWif.DashStyleEnum.Solid);
                    }
                }
                return _rainbowPensLookupTable;
            }
        }


        #endregion
    }
}
