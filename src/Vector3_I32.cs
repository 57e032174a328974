/*
 * An integer 3D vector, the type GridBox uses for its dimensions, with component indexing,
 * in-place min and max, arithmetic and value equality. GetHashCode reuses DataHash, so equal
 * vectors hash alike in dictionaries and sets.
 */
using System;

namespace Zalvevex.WIF
{
    [Serializable]
    public struct Vector3_I32
    {
        public int X;
        public int Y;
        public int Z;

        public static readonly Vector3_I32 V111 = new Vector3_I32(1, 1, 1);

        public Vector3_I32(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// As in Vector3, only 0 to 2 are valid indices, and the setter changes only the variable
        /// it is called on.
        /// </summary>
        public int this[int i]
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
        /// Replaces each component by the smaller of it and the other's.
        /// </summary>
        public void MinWith(Vector3_I32 other)
        {
            // This mutates the struct itself; called on a copy, such as a value returned by a
            // property, the change is lost.
            X = Math.Min(X, other.X);
            Y = Math.Min(Y, other.Y);
            Z = Math.Min(Z, other.Z);
        }

        /// <summary>
        /// Replaces each component by the larger of it and the other's.
        /// </summary>
        public void MaxWith(Vector3_I32 other)
        {
            // Folding each point of a set into MinWith and MaxWith gives the per-axis lower and
            // upper bounds.
            X = Math.Max(X, other.X);
            Y = Math.Max(Y, other.Y);
            Z = Math.Max(Z, other.Z);
        }

        public int MinComponent()
        {
            // For example, (4, -1, 7) gives -1.
            return MathUtils.Min(X, Y, Z);
        }

        public Vector3 ToVector3()
        {
            return new Vector3(X, Y, Z);
        }

        public string ToStringWithSep(string separator)
        {
            // int.ToString uses the current culture, which decides how the negative sign is
            // written.
            return X.ToString() + separator + Y.ToString() + separator + Z.ToString();
        }

        public override string ToString()
        {
            return "(" + ToStringWithSep(", ") + ")";
        }

        /// <summary>
        /// Integer division truncates toward zero, and a zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static Vector3_I32 IntegerDivisionOperator(Vector3_I32 v, int divisor)
        {
            // For example, (7, -7, 3) divided by 2 gives (3, -3, 1).
            return new Vector3_I32(v.X / divisor, v.Y / divisor, v.Z / divisor);
        }

        public static Vector3_I32 operator +(Vector3_I32 a, Vector3_I32 b)
        {
            // Arithmetic is unchecked by default, so components near int.MaxValue wrap around.
            return new Vector3_I32(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3_I32 operator -(Vector3_I32 a, Vector3_I32 b)
        {
            return new Vector3_I32(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public bool Equals(Vector3_I32 other)
        {
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        /// <summary>
        /// Equality compares component by component, and together with the Equals(object) and
        /// GetHashCode overrides it gives value semantics in collections.
        /// </summary>
        public static bool operator ==(Vector3_I32 a, Vector3_I32 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Vector3_I32 a, Vector3_I32 b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object o)
        {
            // Any other type, a boxed Vector3 included, is unequal.
            return o is Vector3_I32 && Equals((Vector3_I32)o);
        }

        public override int GetHashCode()
        {
            return DataHash();
        }

        public int DataHash()
        {
            return 1151 ^ X.DataHash() ^ (Y.DataHash() << 1) ^ (Z.DataHash() << 2);
        }
    }
}
