using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace Zalvevex.WIF
{
    /// <summary>
    /// StringUtils - misc string functions, includes a comparer for "natural order"
    /// </summary>
    /// <remarks>
    /// This is more resource-intensive than the standard comparer.
    /// Use the special function SortInNaturalOrder to sort collection of strings
    /// </remarks>
    /// <example>
    /// string[] values = new string[103];
    /// for (int i = 0; i < values.Length; i++)
    ///     values[i] = "000_c" + i + ";1.wif.gz";
    /// values.SortInNaturalOrder();
    /// </example>
    public static class StringUtils
    {
        /// <summary>
        /// Perform a "natural order" sort of the list
        /// </summary>
        /// <param name="values"></param>
        public static void SortInNaturalOrder(this string[] values)
        {
            // Sorts in place and needs shlwapi.dll, so it is Windows-only.
            Array.Sort(values, new NaturalOrderComparerNative());
        }

        /// <summary>
        /// WIN32 specific - use native function for "Natural Order" string comparison
        /// </summary>
        public sealed class NaturalOrderComparerNative : IComparer, IComparer<string>
        {

            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int StrCmpLogicalW(string psz1, string psz2);

            public int Compare(string a, string b)
            {
                // Digit runs compare as numbers, so "000_c9;1.wif.gz" sorts before
                // "000_c10;1.wif.gz", unlike an ordinal sort.
                return StrCmpLogicalW(a, b);
            }

            /// IComparer - Compare
            public int Compare(object x, object y)
            {
                // Any non-string argument becomes null before it reaches the native call.
                string a = x as string;
                string b = y as string;
                return Compare(a, b);
            }
        }

    }
}
