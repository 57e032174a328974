/*
 * Holds a mutable 3D vector of 16-bit integer components. It can be built from components, from an
 * array, or from a Vector3_Obj, whose values are rounded half away from zero. In-place mutators
 * such as Add, Negate and AbsMe change the fields, while the operators return new values. Results
 * are narrowed back to short with explicit casts. The Length setter rescales all three components
 * and rounds each one, so the stored length only approximates the requested value. Equality and
 * hashing both depend only on X, Y and Z.
 */
using System;
using System.Linq;

namespace Zalvevex.WIF
{
    [Serializable]
    public struct Vector3_I16
    {
        public short X;
        public short Y;
        public short Z;

        public Vector3_I16(short x, short y, short z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// vals must hold at least three elements; any extra elements are ignored, and a shorter
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public Vector3_I16(short[] vals)
        {
            X = vals[0];
            Y = vals[1];
            Z = vals[2];
        }

        public Vector3_I16(Vector3_Obj v)
        {
            // Adding or subtracting 0.5 before the cast, which truncates toward zero, rounds half
            // away from zero: 2.5 gives 3, -2.5 gives -3, 1.4 gives 1.
            short newX = (v.X >= 0) ? (short)(v.X + 0.5) : (short)(v.X - 0.5);
            short newY = (v.Y >= 0) ? (short)(v.Y + 0.5) : (short)(v.Y - 0.5);
            short newZ = (v.Z >= 0) ? (short)(v.Z + 0.5) : (short)(v.Z - 0.5);

            X = newX;
            Y = newY;
            Z = newZ;
        }

        public void SetV(short NewX, short NewY, short NewZ)
        {
            X = NewX;
            Y = NewY;
            Z = NewZ;
        }

        public double Length
        {
            get
            {
                return Math.Sqrt(LengthSquared());
            }
            // A zero vector has no direction, so the whole requested length goes onto X, and
            // setting 4 gives (4,0,0). Otherwise each component is scaled by value/len and
            // rounded, and a negative value reverses the direction.
            set
            {
                unchecked
                {
                    if (X == 0 && Y == 0 && Z == 0)
                    {
                        short x = (value >= 0) ? (short)(value + 0.5) : (short)(value - 0.5);
                        X = x;
                    }
                    else
                    {
                        // len is read before any field changes, and this branch guarantees it is
                        // nonzero.
                        double len = Length;

                        double DblX = X * value / len;
                        short newX = (DblX >= 0) ? (short)(DblX + 0.5) : (short)(DblX - 0.5);
                        double DblY = Y * value / len;
                        short newY = (DblY >= 0) ? (short)(DblY + 0.5) : (short)(DblY - 0.5);
                        double DblZ = Z * value / len;
                        short newZ = (DblZ >= 0) ? (short)(DblZ + 0.5) : (short)(DblZ - 0.5);

                        this.X = newX;
                        this.Y = newY;
                        this.Z = newZ;
                    }
                }
            }
        }

        public long LengthSquared()
        {
            unchecked
            {
                // Each component is widened to long before squaring, so even three components of
                // -32768 sum without overflow.
                return (long)X * X + (long)Y * Y + (long)Z * Z;
            }
        }

        /// <summary>
        /// Returns the minimum component of the current Vector3.
        /// </summary>
        public short MinComponent()
        {
            unchecked
            {
                return MathUtils.Min(X, Y, Z);
            }
        }

        /// <summary>
        /// Returns the maximum component of the current Vector3.
        /// </summary>
        public short MaxComponent()
        {
            unchecked
            {
                return MathUtils.Max(X, Y, Z);
            }
        }

        public int BoxVolume()
        {
            unchecked
            {
                // The product is computed in int, and inside unchecked a result beyond int range
                // wraps instead of throwing.
                return X * Y * Z;
            }
        }

        public Vector3 ToVector3()
        {
            return new Vector3(X, Y, Z);
        }

        public string ToStr(string Separator)
        {
            return X.ToString() + Separator + Y.ToString() + Separator + Z.ToString();
        }

        public override string ToString()
        {
            return "(" + ToStr(", ") + ")";
        }

        public Vector3_I16 Abs()
        {
            // Math.Abs(short) throws OverflowException for short.MinValue, because 32768 has no
            // short representation.
            return new Vector3_I16(Math.Abs(X), Math.Abs(Y), Math.Abs(Z));
        }

        public void AbsMe()
        {
            X = Math.Abs(X);
            Y = Math.Abs(Y);
            Z = Math.Abs(Z);
        }

        public static Vector3_I16 operator -(Vector3_I16 v)
        {
            unchecked
            {
                // Inside unchecked, negating -32768 and casting back to short yields -32768 again.
                return new Vector3_I16((short)-v.X, (short)-v.Y, (short)-v.Z);
            }
        }

        public void Negate()
        {
            X = (short)-X;
            Y = (short)-Y;
            Z = (short)-Z;
        }

        public void Subtract(Vector3_I16 v)
        {
            // Compound assignment on short performs the arithmetic in int and implicitly casts the
            // result back to short.
            X -= v.X;
            Y -= v.Y;
            Z -= v.Z;
        }

        public void Add(Vector3_I16 vec)
        {
            X += vec.X;
            Y += vec.Y;
            Z += vec.Z;
        }

        public void MultiplyByScalar(short s)
        {
            X *= s;
            Y *= s;
            Z *= s;
        }

        public static Vector3_I16 operator +(Vector3_I16 v3a, Vector3_I16 v3b)
        {
            return new Vector3_I16((short)(v3a.X + v3b.X), (short)(v3a.Y + v3b.Y), (short)(v3a.Z + v3b.Z));
        }
        public static Vector3_I16 operator -(Vector3_I16 v3a, Vector3_I16 v3b)
        {
            return new Vector3_I16((short)(v3a.X - v3b.X), (short)(v3a.Y - v3b.Y), (short)(v3a.Z - v3b.Z));
        }
        public static Vector3_I16 operator *(Vector3_I16 v, short Scale)
        {
            return new Vector3_I16((short)(v.X * Scale), (short)(v.Y * Scale), (short)(v.Z * Scale));
        }
        public static Vector3_I16 operator *(short Scale, Vector3_I16 v)
        {
            return new Vector3_I16((short)(v.X * Scale), (short)(v.Y * Scale), (short)(v.Z * Scale));
        }
        public static Vector3_I16 operator /(Vector3_I16 v, short Divisor)
        {
            // Integer division truncates toward zero, so (7,-7,3)/2 gives (3,-3,1); a Divisor of
            // zero throws DivideByZeroException.
            return new Vector3_I16((short)(v.X / Divisor), (short)(v.Y / Divisor), (short)(v.Z / Divisor));
        }

        /// <summary>
        /// Multiplies component by component, which is neither a dot product nor a cross product.
        /// </summary>
        public static Vector3_I16 operator *(Vector3_I16 v3a, Vector3_I16 v3b)
        {
            return new Vector3_I16((short)(v3a.X * v3b.X), (short)(v3a.Y * v3b.Y), (short)(v3a.Z * v3b.Z));
        }

        public int Dot(Vector3_I16 OtherV3)
        {
            return (X * OtherV3.X) + (Y * OtherV3.Y) + (Z * OtherV3.Z);
        }

        public Vector3_I16 Cross(Vector3_I16 OtherV3)
        {
            // The negated middle term equals Z*Other.X - X*Other.Z, giving the standard cross
            // product.
            return new Vector3_I16((short)(Y * OtherV3.Z - Z * OtherV3.Y), (short)-((X * OtherV3.Z - Z * OtherV3.X)), (short)(X * OtherV3.Y - Y * OtherV3.X));
        }

        public bool Equals(Vector3_I16 other)
        {
            return X == other.X && Y == other.Y && Z == other.Z;
        }
        public static bool Equals(Vector3_I16 a, Vector3_I16 b)
        {
            return a.Equals(b);
        }
        public static bool operator ==(Vector3_I16 a, Vector3_I16 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Vector3_I16 a, Vector3_I16 b)
        {
            return (!Equals(a, b));
        }

        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            // An exact type match is required, so only a boxed Vector3_I16 can compare equal.
            if (o.GetType() != typeof(Vector3_I16))
                return false;  // Not even the right type

            Vector3_I16 other = (Vector3_I16)o;

            return Equals(other);
        }

        /// <summary>
        /// Equal vectors always produce equal hashes, because DataHash reads only the three
        /// components.
        /// </summary>
        public override int GetHashCode()
        {
            return DataHash();
        }

        /// <summary>
        /// Creates a hash for our data.
        /// </summary>
        public int DataHash()
        {
            // The per-component hashes are XORed with a constant; because XOR is
            // order-independent, permuted vectors such as (1,2,3) and (3,2,1) can hash alike.
            return 1147 ^ ArrayExtension.DataHash(X)
                ^ ArrayExtension.DataHash(Y)
                ^ ArrayExtension.DataHash(Z);
        }

        public void DebugPrint(string Title)
        {
        }

        public static void Test()
        {
            Vector3_I16 v3 = new Vector3_I16();
            Vector3_I16 v3Other = new Vector3_I16(1, 2, 3);

            v3.X = 1;
            v3.Y = 2;
            v3.Z = 3;

            v3.SetV(2, 3, 5);
            v3Other.SetV(4, 6, 10);

            // v3Other (4,6,10) has length √152≈12.33 and v3 (2,3,5) has length √38≈6.164; the
            // scale factor is 2, so v3 becomes (4,6,10).
            v3.Length = v3Other.Length;
            // Scaling by 4/12.33 gives 1.298, 1.947 and 3.245, which round to (1,2,3), whose
            // actual length is √14≈3.74.
            v3.Length = 4;
            v3Other.Length = 6;

            v3.SetV(-1, 2, 5);
            v3Other.SetV(2, 1, 0);

            // (-1,2,5)×(2,1,0) yields (2·0−5·1, −((−1)·0−5·2), (−1)·1−2·2) = (-5,10,-5).
            Vector3_I16 v3Cross = v3.Cross(v3Other);

            v3.SetV(1, 0, 0);
            v3Other.SetV(0, 1, 0);
            v3Cross.SetV(0, 0, 1);
        }
    }
}
