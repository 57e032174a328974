using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zalvevex.WIF
{
    /// <summary>
    /// A pen description that does not hold a GDI+ object; ToSystemDrawingPen makes one to draw
    /// with.
    /// </summary>
    [Serializable]
    public class PenWif
    {
        public enum DashStyleEnum { Solid = 0, Dash = 1, Dot = 2, DashDot = 3, DashDotDot = 4 }

        /// <summary>
        /// The shadow is this many pixels wider than the pen, as in SysUtils.Shadow.
        /// </summary>
        const float ShadowBorder = 2;

        public ColorWif Color { get; set; }
        public float Width { get; set; }
        public DashStyleEnum DashStyle { get; set; }

        public PenWif(ColorWif color, float width, DashStyleEnum dashStyle)
        {
            Color = color;
            Width = width;
            DashStyle = dashStyle;
        }

        /// <summary>
        /// A wider pen of the same dash style in shadowColor, or in black when it is null.
        /// </summary>
        public PenWif ShadowPen(ColorWif shadowColor)
        {
            return new PenWif(shadowColor ?? Colors.Black, Width + ShadowBorder, DashStyle);
        }

        /// <summary>
        /// The caller owns the returned pen and must dispose it.
        /// </summary>
        public Pen ToSystemDrawingPen()
        {
            return new Pen(Color.ToSystemDrawingColor(), Width) { DashStyle = (DashStyle)DashStyle };
        }
    }
}
