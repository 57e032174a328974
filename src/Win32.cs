/*
 * Exposes two native Windows calls through P/Invoke: GetGuiResources, which takes a GR_ constant
 * to count current or peak GDI or USER objects for a process, and CreatePen.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalvevex.WIF
{
	public static class Win32
	{
            #region GDI/USER Handle Count

            public const int GR_GDIOBJECTS = 0;
            public const int GR_USEROBJECTS = 1;
            public const int GR_GDIOBJECTS_PEAK = 2;
            public const int GR_USEROBJECTS_PEAK = 4;

            [DllImport("user32.dll")]
            public static extern UInt32 GetGuiResources(IntPtr hProcess, UInt32 uiFlags);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreatePen(PenStyle fnPenStyle, int nWidth, UInt32 crColor);

            /// <summary>
            /// Packs separate fields: the low nibble holds the line style, 0xF00 masks the end cap,
            /// 0xF000 the join and 0xF0000 the pen type, and zero members are the defaults of their
            /// field. Example: PS_DASH | PS_ENDCAP_FLAT | PS_GEOMETRIC gives 0x10201.
            /// </summary>
            public enum PenStyle : int
            {
                PS_SOLID = 0,
                PS_DASH = 1, 
                PS_DOT = 2,
                PS_DASHDOT = 3,
                PS_DASHDOTDOT = 4,
                PS_NULL = 5,
                PS_INSIDEFRAME = 6,
                PS_USERSTYLE = 7,
                PS_ALTERNATE = 8,
                PS_STYLE_MASK = 0x0000000F,
                PS_ENDCAP_ROUND = 0x00000000,
                PS_ENDCAP_SQUARE = 0x00000100,
                PS_ENDCAP_FLAT = 0x00000200,
                PS_ENDCAP_MASK = 0x00000F00,
                PS_JOIN_ROUND = 0x00000000,
                PS_JOIN_BEVEL = 0x00001000,
                PS_JOIN_MITER = 0x00002000,
                PS_JOIN_MASK = 0x0000F000,
                PS_COSMETIC = 0x00000000,
                PS_GEOMETRIC = 0x00010000,
                PS_TYPE_MASK = 0x000F0000
            }
            #endregion

   }
}
