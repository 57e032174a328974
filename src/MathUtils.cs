using System;
using System.Globalization;

namespace Zalvevex.WIF
{
    public static class MathUtils
    {
        /// <summary>
        /// A closed interval from Min to Max.
        /// </summary>
        public class Range
        {
            public double Min;
            public double Max;

            public Range(double min, double max)
            {
                Min = min;
                Max = max;
            }
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        /// <summary>
        /// Rounds to the nearest int, halves away from zero: 2.5 gives 3, -2.5 gives -3.
        /// </summary>
        public static int Round(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static int Min(int a, int b) { return a < b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static long Max(long a, long b) { return a > b ? a : b; }
        public static int Min(int a, int b, int c) { return Min(Min(a, b), c); }
        public static int Max(int a, int b, int c) { return Max(Max(a, b), c); }
        public static short Min(short a, short b, short c) { return (short)Min((int)a, b, c); }
        public static short Max(short a, short b, short c) { return (short)Max((int)a, b, c); }
        public static float Min(float a, float b, float c) { return Math.Min(Math.Min(a, b), c); }
        public static float Max(float a, float b, float c) { return Math.Max(Math.Max(a, b), c); }

        /// <summary>
        /// value limited to the range min..max.
        /// </summary>
        public static int Clamp(int min, int value, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Formats value with significantDigits significant digits but at least minDecimals
        /// decimals; with trim, trailing zeros beyond minDecimals are dropped. Example: 1234.5678
        /// with (4, 0, true) gives "1235", 0.012345 gives "0.01235".
        /// </summary>
        public static string NumberToSignificantDigitString(this double value, int significantDigits, int minDecimals, bool trim)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return value.ToString(CultureInfo.InvariantCulture);
            int digitsBeforePoint = (value == 0) ? 1 : (int)Math.Floor(Math.Log10(Math.Abs(value))) + 1;
            int decimals = Clamp(minDecimals, significantDigits - digitsBeforePoint, 15);
            string s = Math.Round(value, decimals).ToString("F" + decimals, CultureInfo.InvariantCulture);
            if (trim && decimals > minDecimals)
            {
                int keep = s.Length - (decimals - minDecimals);
                while (s.Length > keep && s[s.Length - 1] == '0')
                    s = s.Substring(0, s.Length - 1);
                s = s.TrimEnd('.');
            }
            return s;
        }

        /// <summary>
        /// Gaussian of standard deviation sigma (in samples), cut sigmas deviations from the
        /// centre; the length is odd and the weights sum to 1.
        /// </summary>
        public static double[] CalculateGaussianBlurringKernel(double sigma, int sigmas)
        {
            int half = (int)Math.Ceiling(sigma * sigmas);
            double[] kernel = new double[2 * half + 1];
            double sum = 0;
            for (int i = -half; i <= half; i++)
            {
                kernel[i + half] = Math.Exp(-(i * i) / (2 * sigma * sigma));
                sum += kernel[i + half];
            }
            for (int i = 0; i < kernel.Length; i++)
                kernel[i] /= sum;
            return kernel;
        }
    }
}
