/*
 * A double 3D vector for points and offsets, with arithmetic, a NaN invalid marker, formatting,
 * and conversions to float points, arrays and rounded integer vectors. Three comparers order
 * vectors by a single component for sorting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Zalvevex.WIF
{
    /// <summary>
    /// A point or direction in 3D with double components. NaN components mark an invalid vector.
    /// </summary>
    [Serializable]
    public struct Vector3
    {
        public double X;
        public double Y;
        public double Z;

        public static readonly Vector3 V000 = new Vector3(0, 0, 0);

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Only the first three entries are read; a shorter array throws IndexOutOfRangeException
        /// and extra entries are ignored.
        /// </summary>
        public Vector3(double[] vals)
        {
            X = vals[0];
            Y = vals[1];
            Z = vals[2];
        }

        public static Vector3 NewInvalid()
        {
            return new Vector3(double.NaN, double.NaN, double.NaN);
        }

        /// <summary>
        /// Only NaN marks a vector invalid; infinite components still count as valid.
        /// </summary>
        public bool IsValid
        {
            get { return !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z); }
        }

        /// <summary>
        /// Indices 0, 1 and 2 address X, Y and Z and any other index throws; on a struct the setter
        /// changes only the variable it is called on, so setting an element of a copy leaves the
        /// original unchanged.
        /// </summary>
        public double this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (i)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Leaving out the square root keeps this cheap; compare it with a squared distance, as
        /// IsUnity does with its tolerance.
        /// </summary>
        public double LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// A zero divisor gives infinite or NaN components rather than an exception, as with any
        /// double division.
        /// </summary>
        public static Vector3 operator /(Vector3 v, double divisor)
        {
            return new Vector3(v.X / divisor, v.Y / divisor, v.Z / divisor);
        }

        public int DataHash()
        {
            // Y's hash is shifted one bit and Z's two, so the components are not combined
            // symmetrically, and the leading constant differs from those used by Vector2 and
            // Vector3_I32.
            return 1153 ^ X.DataHash() ^ (Y.DataHash() << 1) ^ (Z.DataHash() << 2);
        }

        public string ToStr(int decimals)
        {
            string format = "F" + decimals;
            // Invariant culture fixes the decimal point; ToStr(2) of (1, 2.5, -3) gives "1.00,
            // 2.50, -3.00".
            return X.ToString(format, CultureInfo.InvariantCulture) + ", " + Y.ToString(format, CultureInfo.InvariantCulture) + ", " + Z.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops Z.
        /// </summary>
        public PointF ToPointF()
        {
            // The narrowing to float loses digits for large or very precise values.
            return new PointF((float)X, (float)Y);
        }

        public double[] ToF64Array()
        {
            return new double[] { X, Y, Z };
        }

        /// <summary>
        /// Each component is rounded to the nearest integer, halves away from zero.
        /// </summary>
        public Vector3_I32 ToVector3_I32()
        {
            // For example, (2.5, -2.5, 0.4) becomes (3, -3, 0).
            return new Vector3_I32(MathUtils.Round(X), MathUtils.Round(Y), MathUtils.Round(Z));
        }
    }

    /// <summary>
    /// Each comparer orders by one component only, so vectors with equal X compare as equal
    /// whatever their Y and Z; double.CompareTo places NaN before every number.
    /// </summary>
    public class Vector3ComparerX : IComparer<Vector3>
    {
        public int Compare(Vector3 a, Vector3 b)
        {
            return a.X.CompareTo(b.X);
        }
    }

    public class Vector3ComparerY : IComparer<Vector3>
    {
        public int Compare(Vector3 a, Vector3 b)
        {
            return a.Y.CompareTo(b.Y);
        }
    }

    public class Vector3ComparerZ : IComparer<Vector3>
    {
        public int Compare(Vector3 a, Vector3 b)
        {
            return a.Z.CompareTo(b.Z);
        }
    }
}
