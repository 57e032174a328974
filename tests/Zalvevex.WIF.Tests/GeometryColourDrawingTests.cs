/*
 * Checks the library's integer boxes and vectors, similarity mapping, colour-space conversions,
 * colour lookup tables and shadowed GDI+ drawing. Most tests compare against hand-worked numbers.
 * The drawing test renders into a 100 by 100 bitmap and samples the pixels where each line and its
 * shadow should fall. Those samples are compared as whole ARGB values against the static Line and
 * Shadow colours.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class GeometryColourDrawingTests
    {
        [Fact]
        public void BoxAndVectorSelfTests()
        {
            // Runs the types' own built-in checks: Test must return true, and Demo and
            // Vector3_I16.Test must not throw.
            Assert.True(BoxI32.Test());
            BoxI32.Demo();
            Vector3_I16.Test();
            // Corners may come in any order and with fractions. The min corner floors to (0, 1, 2)
            // and the max corner ceils to (3, 6, 3). Size counts cells inclusively: 3 - 0 + 1 = 4,
            // 6 - 1 + 1 = 6, 3 - 2 + 1 = 2.
            var box = new BoxI32(new Vector3(0.4, 5.6, 2), new Vector3(3, 1, 2.5));
            Assert.Equal("(0, 1, 2)-(3, 6, 3) size=(4, 6, 2)", box.DbgStr);
            Assert.True(box.IsInside(new Vector3(2, 2, 2)));
            Assert.Equal(new Vector3(3, 6, 3), box.ToBox().CornerB);
            // Each coordinate is clamped into the box: 9 becomes 3, -4 becomes 1, and 3 stays.
            Assert.Equal(new Vector3_I32(3, 1, 3), box.Clamp(new Vector3_I32(9, -4, 3)));
            // Snapping to the grid covers a whole 16-block on every axis, odd spans included.
            var z = new BoxI32(new Vector3_I32(0, 0, 30), new Vector3_I32(40, 40, 33));
            z.RoundZToSnapToGrid();
            // Only Z changes: 30..33 becomes 32..47.
            Assert.Equal(new[] { 32, 47 }, new[] { z.CornerMin.Z, z.CornerMax.Z });
            foreach (int span in new[] { 3, 4, 5, 15 })
                for (int at = 0; at < 16; at++)
                {
                    var snap = new BoxI32(new Vector3_I32(at, at + 5, at + 9), new Vector3_I32(at + span, at + 5 + span, at + 9 + span));
                    snap.RoundToSnapToGrid();
                    // On every axis the min must be a multiple of 16, the max must end at 15
                    // within its block, and max - min + 1 must be a multiple of 16.
                    for (int axis = 0; axis < 3; axis++)
                        Assert.Equal(new[] { 0, 15, 15 }, new[] { snap.CornerMin[axis] % 16, snap.CornerMax[axis] % 16, (snap.CornerMax - snap.CornerMin)[axis] % 16 });
                }
            var v = new Vector3_I16(3, 4, 0);
            Assert.Equal(5, v.Length);
            // (-1, 2, 5) × (2, 1, 0) = (2*0 - 5*1, 5*(2) - (-1)*0, (-1)*1 - 2*2) = (-5, 10, -5).
            Assert.Equal(new Vector3_I16(-5, 10, -5), new Vector3_I16(-1, 2, 5).Cross(new Vector3_I16(2, 1, 0)));
        }

        [Fact]
        public void ErodeCollapsesAThinAxisOntoOneCell()
        {
            var box = new BoxI32(new Vector3_I32(0, 0, 0), new Vector3_I32(4, 10, 4));
            // X spans 0..4, too thin to lose 3 cells from each side, so it collapses onto its
            // middle cell 2; Y 0..10 shrinks to 3..7.
            box.Erode(3);
            Assert.Equal(new[] { 2, 2 }, new[] { box.CornerMin.X, box.CornerMax.X });
            Assert.Equal(new[] { 3, 7 }, new[] { box.CornerMin.Y, box.CornerMax.Y });
            var other = new BoxI32(new Vector3_I32(0, 0, 0), new Vector3_I32(4, 4, 4));
            // With the second argument, Z is expected to collapse to 2..2 while X keeps 0..4.
            other.Erode(2, 3);
            Assert.Equal(new[] { 2, 2, 0, 4 }, new[] { other.CornerMin.Z, other.CornerMax.Z, other.CornerMin.X, other.CornerMax.X });
        }

        [Fact]
        public void SimilarityMapsAndMapsBack()
        {
            // A quarter turn about Z, scaled by 2, moved by (1, 2, 3).
            var m = new SpaceMapperSimilarity(2, new double[] { 0, -1, 0, 1, 0, 0, 0, 0, 1 }, new Vector3(1, 2, 3));
            // The rotation takes (1, 2, 1) to (-2, 1, 1), scaling gives (-4, 2, 2) and the shift
            // gives (-3, 4, 5), so the nine numbers are read row by row.
            Assert.Equal(new Vector3(-3, 4, 5), m.Map(1, 2, 1));
            Assert.Equal(new Vector3(1, 2, 1), m.MapBack(m.Map(new Vector3(1, 2, 1))));
            var inverse = m.InverseI();
            Assert.Equal(new Vector3(1, 2, 1), inverse.Map(new Vector3(-3, 4, 5)));
            // Composing with the inverse must give the identity within 1e-12.
            Assert.True(((SpaceMapperSimilarity)m.ConcatenateI(inverse)).IsUnity(1e-12));
            Assert.False(m.IsUnity());
            m.SetToUnity();
            Assert.True(m.IsUnity());
        }

        [Fact]
        public void HslAndHsvRoundTrips()
        {
            foreach (var c in new[] { Colors.Red, Colors.CyanMediumDark, Colors.GrayMediumBright, Colors.OrangeBrightest })
            {
                double h, s, l;
                ColorSpaces.Rgb2Hsl(c, out h, out s, out l);
                // The HSL round trip must be exact at 8 bits per channel for these colours.
                Assert.Equal(c.ToArgb(), ColorSpaces.Hsl2Rgb((float)h, (float)s, (float)l).ToArgb());
            }
            // Hue 0, full saturation and lightness 0.5 give pure opaque red.
            Assert.Equal(0xFFFF0000u, ColorSpaces.Hsl2Rgb(0, 1, 0.5f).ToU32());
            int[] hsv = ColorSpaces.Rgb2Hsv(255, 128, 0);
            int[] rgb = ColorSpaces.Hsv2Rgb(hsv[0], hsv[1], hsv[2]);
            // The HSV round trip may drift by up to 2 per channel.
            for (int i = 0; i < 3; i++)
                Assert.InRange(rgb[i], new[] { 255, 128, 0 }[i] - 2, new[] { 255, 128, 0 }[i] + 2);
            Assert.Equal(255, ColorSpaces.Hsv2RgbLookupTable(255, 255).Length);
            Assert.Equal(0xFF102030u, ColorSpaces.ToArgb(0x10, 0x20, 0x30));
            // The four-argument form takes alpha first.
            Assert.Equal(0x80102030u, ColorSpaces.ToArgb(0x80, 0x10, 0x20, 0x30));
            Assert.Equal(Color.FromArgb(0x80, 1, 2, 3), ColorWif.FromU32(0x80010203).ToSystemDrawingColor());
        }

        [Fact]
        public void InterpolatesColoursAndValues()
        {
            var c = ColorSpaces.Interpolate(ColorWif.FromRgb(0, 100, 200), ColorWif.FromRgb(255, 0, 200), 0.5);
            // Per-channel midpoints are truncated: (0 + 255) / 2 gives 127 and (100 + 0) / 2 gives
            // 50, while A stays 255 and B 200.
            Assert.Equal(new byte[] { 255, 127, 50, 200 }, new[] { c.A, c.R, c.G, c.B });
            // Only red differs: 0xC8 and 0x64 are 200 and 100, which meet at 150, 0x96.
            Assert.Equal(0xFF966432u, ColorSpaces.Interpolate(0xFFC86432u, 0xFF646432u, 0.5));
            Assert.Equal(75, ColorSpaces.Interpolate(0, 25, 100, 100, 0), 9);
            // The second call passes equal first and third arguments; the expected 5 lies halfway
            // between its last two.
            Assert.Equal(5, ColorSpaces.Interpolate(1, 7, 1, 0, 10), 9);
        }

        [Fact]
        public void LutBuilders()
        {
            int[] hump = ColorSpaces.BuiltLutHump(0, 10, 20, 30, 40, 50, 256);
            // Samples are read at offsets from index 32768 of the table.
            Assert.Equal(new[] { 1, 65, 256, 256, 1 }, new[] { hump[32768], hump[32768 + 5], hump[32768 + 20], hump[32768 + 30], hump[32768 + 50] });
            int[] rgba = ColorSpaces.BuiltLutHumpRgba(10, 20, 30, 40, 50, 60);
            Assert.Equal(new[] { Colors.BlueDarkest.ToArgb(), Colors.GrayMediumBright.ToArgb(), Colors.GreenDarkest.ToArgb() }, new[] { rgba[0], rgba[35], rgba[4095] });
            int[] rainbow = ColorSpaces.BuiltLutArgbRainbow(24, 100);
            // The step from black to darkest blue falls between entries 423 and 424.
            Assert.Equal(new[] { Colors.Black.ToArgb(), Colors.BlueDarkest.ToArgb(), Colors.White.ToArgb() }, new[] { rainbow[423], rainbow[424], rainbow[4095] });
            uint[] odd = ColorSpaces.BuiltLutArgbRainbowOddReverse(24, 100);
            Assert.Equal(Colors.Black.ToU32(), odd[33191]);
            // Likewise 33191 is black and 33192 already holds another colour.
            Assert.NotEqual(odd[33191], odd[33192]);
            uint[] dim = ColorSpaces.BuiltLutArgbRainbowOddReverseScaled(24, 100, 0.5);
            var full = ColorWif.FromU32(odd[40000]);
            var half = ColorWif.FromU32(dim[40000]);
            // Scaling by 0.5 halves each colour channel with integer division and keeps alpha at
            // 255.
            Assert.Equal(new[] { 255, full.R / 2, full.G / 2, full.B / 2 }, new int[] { half.A, half.R, half.G, half.B });
        }

        [Fact]
        public void RainbowTablesRunFromBlueToRed()
        {
            var colours = ColorSpaces.RainbowColorsLookupTable;
            Assert.Equal(ColorSpaces.RAINBOW_COLORS_LOOKUP_TABLE_LENGTH, colours.Length);
            Assert.Equal(0xFF0000FFu, colours[0].ToU32());
            // Entry 0 is pure blue and entry 170 pure red.
            Assert.Equal(0xFFFF0000u, colours[170].ToU32());
            var pens = ColorSpaces.RainbowPensLookupTable;
            // Pens reuse the instances from the colour table rather than copies.
            Assert.Same(colours[85], pens[85].Color);
            Assert.Equal(1, pens[0].Width);
        }

        [Fact]
        public void PerceptionUniformPaletteHas47DistinctColoursDarkToBright()
        {
            var all = ColorSpaces.PerceptionUniformColorsAll();
            Assert.Equal(47, all.Length);
            Assert.Equal(47, all.Select(t => t.Item2).Distinct().Count());
            Assert.Equal(47, all.Select(t => t.Item1.ToU32()).Distinct().Count());
            Assert.Equal("Red Darkest", all[0].Item2);
            Assert.Equal("Gray White", all[46].Item2);
            for (int hue = 0; hue <= 8; hue++)
            {
                double previous = -1;
                // Hue 0 runs brightness 0 to 6 and hues 1 to 8 run 1 to 5, giving 7 + 8 * 5 = 47
                // colours, the count asserted above. Within each hue, lightness must rise
                // strictly.
                for (int b = hue == 0 ? 0 : 1; b <= (hue == 0 ? 6 : 5); b++)
                {
                    double h, s, l;
                    ColorSpaces.Rgb2Hsl(ColorWif.PerceptionUniformColors9x7(hue, b), out h, out s, out l);
                    Assert.True(l > previous);
                    previous = l;
                }
            }
            Assert.Equal(0xFF000000u, Colors.Black.ToU32());
            Assert.Equal(0xFFFFFFFFu, Colors.White.ToU32());
            // Transparent keeps white RGB with alpha 0.
            Assert.Equal(0x00FFFFFFu, Colors.Transparent.ToU32());
        }

        /// <summary>
        /// Opaque red and blue, exactly as the drawing is expected to produce them.
        /// </summary>
        static readonly Color Line = Color.FromArgb(255, 255, 0, 0), Shadow = Color.FromArgb(255, 0, 0, 255);

        [Fact]
        public void DrawsWithShadows()
        {
            var pen = new PenWif(ColorWif.FromRgb(255, 0, 0), 2, PenWif.DashStyleEnum.Solid);
            var shadow = ColorWif.FromRgb(0, 0, 255);
            using (var bmp = new Bitmap(100, 100))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                SysUtils.DrawLineWithShadow(g, new Vector3(10, 10, 0), new Vector3(90, 10, 0), pen, shadow);
                SysUtils.DrawLineWithShadow(g, new Point(10, 20), new Point(90, 20), pen, shadow);
                SysUtils.DrawLineWithShadow(g, new PointF(10, 30), new PointF(90, 30), pen, shadow);
                SysUtils.DrawLineWithShadow(g, pen, shadow, new PointF(10, 40), new PointF(90, 40));
                SysUtils.DrawLineWithShadow(g, pen, shadow, new Point(10, 50), new Point(90, 50));
                // Drawing from a single point must leave that pixel white, as checked below.
                SysUtils.DrawLineWithShadow(g, pen, shadow, new Point(50, 95));
                SysUtils.DrawPolyLine(g, pen, shadow, true, new PointF(10, 60), new PointF(30, 60), new PointF(30, 70));
                SysUtils.DrawEllipseWithShadow(g, new RectangleF(60, 60, 20, 20), pen, shadow);
                SysUtils.DrawRectangleWithShadow(g, new Rectangle(10, 80, 20, 10), pen, shadow);
                // A null shadow colour is accepted.
                SysUtils.DrawFilledRectangleWithShadow(g, new RectangleF(60, 85, 10, 5), pen, null);
                // Saved to the temp folder for viewing; nothing reads the file back.
                bmp.Save(Path.Combine(Path.GetTempPath(), "wif-shadows.png"));

                foreach (int y in new[] { 10, 20, 30, 40, 50 })
                {
                    // With the width-2 pen, the line covers row y, the shadow shows one row below,
                    // and row y + 3 stays white.
                    Assert.Equal(Line.ToArgb(), bmp.GetPixel(50, y).ToArgb());
                    Assert.Equal(Shadow.ToArgb(), bmp.GetPixel(50, y + 1).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(50, y + 3).ToArgb());
                }
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(50, 95).ToArgb());
                Assert.Equal(Line.ToArgb(), bmp.GetPixel(20, 60).ToArgb());
                Assert.Equal(Shadow.ToArgb(), bmp.GetPixel(20, 61).ToArgb());
                Assert.Equal(Line.ToArgb(), bmp.GetPixel(70, 60).ToArgb());
                Assert.Equal(Line.ToArgb(), bmp.GetPixel(20, 80).ToArgb());
                Assert.Equal(Line.ToArgb(), bmp.GetPixel(65, 87).ToArgb());
            }
        }

        [Fact]
        public void PensConvertToGdiAndShadowPens()
        {
            var pen = new PenWif(Colors.Green, 3, PenWif.DashStyleEnum.Dash);
            using (var gdi = pen.ToSystemDrawingPen())
                Assert.Equal(new object[] { 3f, System.Drawing.Drawing2D.DashStyle.Dash, Colors.Green.ToSystemDrawingColor() }, new object[] { gdi.Width, gdi.DashStyle, gdi.Color });
            var shadow = pen.ShadowPen(null);
            // The shadow pen is 2 wider than the pen, 3 becoming 5, and is black when no colour is
            // given.
            Assert.Equal(5, shadow.Width);
            Assert.Equal(Colors.Black.ToU32(), shadow.Color.ToU32());
            // GDI+ pens widen the same way: width 2 becomes 4.
            using (var wide = new Pen(Color.Red, 2).Shadow(Color.Blue))
                Assert.Equal(4, wide.Width);
        }
    }
}
