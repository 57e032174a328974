/*
 * Stores a dense complex matrix as one flat row-major array and provides element access,
 * transposition, identity filling, random filling, inversion, text formatting and arithmetic
 * operators. Methods ending in "Me" overwrite this matrix, while their counterparts without the
 * suffix build and return a new matrix and leave this one unchanged. Inversion is not done in
 * managed code: the values are split into parallel real and imaginary double arrays, passed to a
 * native routine, and read back from those same arrays. The operators check shapes where it
 * matters, and a static Test routine logs a walk through most operations, including a timed 500 x
 * 500 inversion check.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Zalvevex.WIF
{
    public class MatrixComplex
    {
        private int _nRows;             // n rows
        private int _nCols;             // n columns
        /// <summary>
        /// Element (i, j) lives at index i * _nCols + j, so all of a row's entries are contiguous;
        /// every indexer, loop and the native call depend on this layout.
        /// </summary>
        private Complex[] _vals = new Complex[0];    // n rows * n columns = total number of elements to store.

        /// <summary>
        /// Takes the side length plus two arrays of nRowsCols * nRowsCols doubles in the same
        /// row-major order as _vals, one holding real parts and one holding imaginary parts. It
        /// returns nothing, so callers read the inverse back out of the arrays they passed in.
        /// </summary>
        [DllImport("vxl_wrapper.dll", EntryPoint = "vxlw_matrix_invert_complex", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vxlw_matrix_invert_complex(int nRowsCols, double[] matrixRe, double[] matrixIm);

        /// <summary>
        /// Gives access to the internal matrix.
        /// </summary>
        public Complex[] Values
        {
            get { return _vals; }
        }

        /// <summary>
        /// Only the flat index is bounds-checked by the runtime; for example, in a 3 x 2 matrix (1,
        /// 0) maps to index 1 * 2 + 0 = 2.
        /// </summary>
        public Complex ValueGet(int i, int j)
        {
            return _vals[i * _nCols + j];
        }

        public void ValueSet(int i, int j, Complex value)
        {
            _vals[i * _nCols + j] = value;
        }

        public int NRows
        {
            get { return _nRows; }
        }

        public int NCols
        {
            get { return _nCols; }
        }

        /// <summary>
        /// Allocates nRows * nCols default elements; the multiply and matrix-vector operators
        /// accumulate onto these default values with +=.
        /// </summary>
        public MatrixComplex(int nRows, int nCols)
        {
            _nRows = nRows;
            _nCols = nCols;
            _vals = new Complex[_nRows * _nCols];
        }

        /// <summary>
        /// Adopts the given array as its storage without copying it, which is why Clone passes in
        /// an already cloned array.
        /// </summary>
        private MatrixComplex(int nRows, int nCols, Complex[] vals)
        {
            _nRows = nRows;
            _nCols = nCols;
            _vals = vals;
        }

        /// <summary>
        /// Return a new cloned copy of this matrix.
        /// </summary>
        public MatrixComplex Clone()
        {
            // Array.Clone makes a new array, so later element assignments on either matrix do not
            // affect the other.
            return new MatrixComplex(_nRows, _nCols, (Complex[]) _vals.Clone());
        }

        /// <summary>
        /// Invert this matrix (which must be square, and may take some time).
        /// </summary>
        public void InvertMe()
        {
            // The shape check runs before any arrays are allocated, so a non-square matrix throws
            // and is left untouched.
            if (_nRows != _nCols)
            {
                throw new Exception("Matrix must be square.");
            }

            // The values are split into parallel real and imaginary arrays in row-major order
            // because the native routine works on plain doubles rather than on Complex values.
            double[] re = new double[_vals.Length];
            double[] im = new double[_vals.Length];

            for (int i = 0; i < _vals.Length; i++)
            {
                re[i] = _vals[i].Re;
                im[i] = _vals[i].Im;
            }

            // The inversion happens in place inside re and im; the loop below then copies those
            // arrays back over this matrix's own elements.
            vxlw_matrix_invert_complex(_nRows, re, im);

            for (int i = 0; i < _vals.Length; i++)
            {
                _vals[i].Re = re[i];
                _vals[i].Im = im[i];
            }
        }

        /// <summary>
        /// Compute the inverse of this matrix (which must be square, and may take some time).
        /// </summary>
        public MatrixComplex Inverse()
        {
            // Same split and native call as InvertMe, but the result is written into a fresh
            // matrix, so this matrix keeps its original values.
            if (_nRows != _nCols)
            {
                throw new Exception("Matrix must be square.");
            }

            double[] re = new double[_vals.Length];
            double[] im = new double[_vals.Length];

            for (int i = 0; i < _vals.Length; i++)
            {
                re[i] = _vals[i].Re;
                im[i] = _vals[i].Im;
            }

            vxlw_matrix_invert_complex(_nRows, re, im);

            MatrixComplex m = new MatrixComplex(_nRows, _nCols);
            Complex[] v = m.Values;
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = new Complex(re[i], im[i]);
            }

            return m;
        }

        /// <summary>
        /// Transpose this matrix.
        /// </summary>
        public void TransposeMe()
        {
            // Make new storage for the transpose.
            Complex[] vt = new Complex[_vals.Length];

            // Element (r, c) of the source moves to (c, r) in a matrix that has _nRows columns.
            // For example, in a 5 x 3 matrix, entry (1, 2) at index 1 * 3 + 2 = 5 moves to index 2
            // * 5 + 1 = 11, which is entry (2, 1) of the new 3 x 5 layout.
            for (int c = 0; c < _nCols; c++)
            {
                for (int r = 0; r < _nRows; r++)
                {
                    vt[c * _nRows + r] = _vals[r * _nCols + c];
                }
            }

            _vals = new Complex[0];
            _vals = vt;

            // We now have a different number of columns and rows, so swap these values as well.
            MathUtils.Swap(ref _nRows, ref _nCols);
        }

        /// <summary>
        /// Return the transpose of this matrix.
        /// </summary>
        public MatrixComplex Transpose()
        {
            // The result is allocated with the dimensions exchanged, and the index mapping is the
            // same one TransposeMe uses.
            MatrixComplex m = new MatrixComplex(_nCols, _nRows);
            for (int c = 0; c < _nCols; c++)
            {
                for (int r = 0; r < _nRows; r++)
                {
                    m._vals[c * _nRows + r] = _vals[r * _nCols + c];
                }
            }
            return m;
        }

        /// <summary>
        /// Make this matrix an identity one (which must be square).
        /// </summary>
        public void IdentityMe()
        {
            if (_nRows != _nCols)
            {
                throw new Exception("Matrix is not a square matrix.");
            }

            // count walks the storage in row-major order, so it always equals r * _nCols + c.
            // Diagonal entries become 1 + 0i and every other entry becomes zero.
            int count = 0;

            for (int r = 0; r < _nRows; r++)
            {
                for (int c = 0; c < _nCols; c++)
                {
                    if (r == c)
                    {
                        _vals[count] = new Complex(1, 0);
                    }
                    else
                    {
                        _vals[count] = new Complex(0, 0);
                    }

                    count++;
                }
            }
        }

        /// <summary>
        /// Return an identity one (which must be square).
        /// </summary>
        public MatrixComplex Identity()
        {
            // Only this matrix's size is used; its values are neither read nor changed.
            if (_nRows != _nCols)
            {
                throw new Exception("Matrix is not a square matrix.");
            }

            MatrixComplex m = new MatrixComplex(_nRows, NCols);
            int count = 0;

            for (int r = 0; r < _nRows; r++)
            {
                for (int c = 0; c < _nCols; c++)
                {
                    if (r == c)
                    {
                        m._vals[count] = new Complex(1, 0);
                    }
                    else
                    {
                        m._vals[count] = new Complex(0, 0);
                    }

                    count++;
                }
            }

            return m;
        }
        /// <summary>
        /// Populate this matrix with random numbers (default min = -1, max = 1).
        /// </summary>
        public void RandomizeMe()
        {
            // Sets both the real and the imaginary part of every element to values in [-1, 1).
            RandomizeMe(-1, 1);
        }

        /// <summary>
        /// Populate this matrix with random numbers in a given range.
        /// </summary>
        public void RandomizeMe(double min, double max)
        {
            // A new Random is created on every call. NextDouble lies in [0, 1), so each part lies
            // in [min, max). For example, with min -1 and max 1 the range is 2, and a draw of 0.25
            // gives -1 + 0.25 * 2 = -0.5.
            Random rand = new Random();

            int count = 0;
            // If max is less than min, the range is negative and the values fall in (max, min]
            // instead.
            double range = max - min;

            for (int r = 0; r < _nRows; r++)
            {
                for (int c = 0; c < _nCols; c++)
                {
                    _vals[count] = new Complex(min + rand.NextDouble() * range, min + rand.NextDouble() * range);
                    count++;
                }
            }
        }

        /// <summary>
        /// Return a randomized matrix (default min = -1; max = 1).
        /// </summary>
        public MatrixComplex Randomize()
        {
            return Randomize(-1, 1);
        }

        /// <summary>
        /// Return a randomized matrix.
        /// </summary>
        public MatrixComplex Randomize(double min, double max)
        {
            // The new matrix has this matrix's size, but this matrix's values are neither read nor
            // changed.
            MatrixComplex m = new MatrixComplex(_nRows, _nCols);

            Random rand = new Random();

            int count = 0;
            double range = max - min;

            for (int r = 0; r < m._nRows; r++)
            {
                for (int c = 0; c < m._nCols; c++)
                {
                    m._vals[count] = new Complex(min + rand.NextDouble() * range, min + rand.NextDouble() * range);
                    count++;
                }
            }

            return m;
        }

        public override string ToString()
        {
            // Each row prints its first _nCols - 1 entries as right-aligned 16-character fields
            // followed by a comma, then its last entry without a comma, then CRLF. A matrix with
            // zero rows gives an empty string.
            int count = 0;
            string str = "";

            for (int r = 0; r < _nRows; r++)
            {
                for (int c = 0; c <= _nCols - 2; c++)
                {
                    str += string.Format("{0,16}, ", _vals[count].ToString());
                    count++;
                }

                str += string.Format("{0,16}", _vals[count].ToString()) + "\r\n";
                count++;
            }

            return str;
        }

        #region Operator overloads
        /// <summary>
        /// Multiply two matrix's together (a must have same number of columns as rows in b).
        /// </summary>
        public static MatrixComplex operator *(MatrixComplex a, MatrixComplex b)
        {
            // An a of size r x n times a b of size n x c gives an r x c result. For example, Test
            // multiplies a 3 x 2 matrix by a 2 x 5 matrix and gets a 3 x 5 matrix.
            if (a._nCols != b._nRows)
            {
                throw new Exception("Matrix a must have same number of columns as there rows in matrix b.");
            }

            MatrixComplex m = new MatrixComplex(a._nRows, b._nCols);
            int count = 0;

            for (int r = 0; r < m._nRows; r++)
            {
                for (int c = 0; c < m._nCols; c++)
                {
                    // Each output entry is the sum over i of a(r, i) * b(i, c), accumulated onto
                    // the new matrix's default element. count advances in step with r * m._nCols +
                    // c.
                    for (int i = 0; i < a._nCols; i++)
                    {
                        m._vals[count] += a._vals[r * a._nCols + i] * b._vals[i * b._nCols + c];
                    }
                    count++;
                }
            }

            return m;
        }

        /// <summary>
        /// Return a * f.
        /// </summary>
        public static MatrixComplex operator *(double f, MatrixComplex a)
        {
            // Only the scalar-on-the-left form is declared here; the result is a new matrix and a
            // is not modified.
            MatrixComplex m = new MatrixComplex(a._nRows, a._nCols);
            int count = 0;

            for (int r = 0; r < m._nRows; r++)
            {
                for (int c = 0; c < m._nCols; c++)
                {
                    m._vals[count] = f * a._vals[r * a._nCols + c];
                    count++;
                }
            }

            return m;
        }

        /// <summary>
        /// Multiply a matrix by a vector (vector must have same number of elements as matrix has columns)
        /// </summary>
        public static VectorNComplex operator *(MatrixComplex a, VectorNComplex b)
        {
            // The result has one element per matrix row, and each element is the dot product of
            // that row with b.
            if (a._nCols != b.NElements)
            {
                throw new Exception("Vector must have same number of elements as columns in matrix.");
            }

            VectorNComplex v = new VectorNComplex(a._nRows);

            Complex[] m = a.Values;
            Complex[] vIn = b.Values;
            Complex[] vOut = v.Values;

            for (int r = 0; r < a._nRows; r++)
            {
                for (int c = 0; c < a._nCols; c++)
                {
                    // Sums are accumulated in place in the array taken from v.Values, and v is
                    // then returned.
                    vOut[r] += m[r * a._nCols + c] * vIn[c];
                }
            }

            return v;
        }

        /// <summary>
        /// Divide a matrix by scalar value (does not change original matrix)
        /// </summary>
        public static MatrixComplex operator /(MatrixComplex a, double f)
        {
            // Each element is divided by f using Complex division by a double; a is not modified.
            MatrixComplex m = new MatrixComplex(a._nRows, a._nCols);
            int count = 0;

            for (int r = 0; r < m._nRows; r++)
            {
                for (int c = 0; c < m._nCols; c++)
                {
                    m._vals[count] = a._vals[r * a._nCols + c] / f;
                    count++;
                }
            }

            return m;
        }

        /// <summary>
        /// Return a + b.
        /// </summary>
        public static MatrixComplex operator +(MatrixComplex a, MatrixComplex b)
        {
            // Both operands must have exactly the same shape, so the same flat index count
            // addresses matching elements in a, b and the result.
            if (a._nRows != b._nRows || a._nCols != b._nCols)
            {
                throw new Exception("Matrix a must have same number of rows and columns as matrix b.");
            }

            MatrixComplex m = new MatrixComplex(a._nRows, a._nCols);
            int count = 0;

            for (int r = 0; r < m._nRows; r++)
            {
                for (int c = 0; c < m._nCols; c++)
                {
                    m._vals[count] = a._vals[count] + b._vals[count];
                    count++;
                }
            }

            return m;
        }

        /// <summary>
        /// Return a - b.
        /// </summary>
        public static MatrixComplex operator -(MatrixComplex a, MatrixComplex b)
        {
            // Subtraction uses the same shape rule and element-by-element pairing as the +
            // operator.
            if ((a._nRows != b._nRows) || (a._nCols != b._nCols))
            {
                throw new Exception("Matrix a must have same number of rows and columns as matrix b.");
            }

            MatrixComplex m = new MatrixComplex(a._nRows, a._nCols);
            int count = 0;

            for (int r = 0; r < m._nRows; r++)
            {
                for (int c = 0; c < m._nCols; c++)
                {
                    m._vals[count] = a._vals[count] - b._vals[count];
                    count++;
                }
            }

            return m;
        }
        #endregion

        #region Test code
        /// <summary>
        /// Logs a sequence of example operations. It shows a default matrix, identity, random fill
        /// and transpose on a 10 x 10 and a 5 x 3 matrix, then a product, scalar scaling, division,
        /// a 3 x 3 inverse checked against the original, a timed 500 x 500 inversion, and a
        /// matrix-vector product.
        /// </summary>
        static public void Test()
        {
            MatrixComplex m = new MatrixComplex(10, 10);

            Log.Info("Zero 10 x 10 matrix:\r\n" + m.ToString());

            m.IdentityMe();
            
            Log.Info("Identity 10 x 10 matrix:\r\n" + m.ToString());
            
            m.RandomizeMe();

            Log.Info("Random 10 x 10 matrix:\r\n" + m.ToString());

            m.TransposeMe();
            Log.Info("Transpose: \r\n" + m.ToString());

            m = new MatrixComplex(5, 3);
            m.RandomizeMe();

            Log.Info("Random 5 x 3 matrix:\r\n" + m.ToString());

            m.TransposeMe();
            Log.Info("Transpose:\r\n" + m.ToString());

            MatrixComplex m4 = new MatrixComplex(3, 2);

            m4.ValueSet(0, 0, new Complex(0, 0));
            m4.ValueSet(0, 1, new Complex(1, 7.1));
            m4.ValueSet(1, 0, new Complex(-2, 3.2));
            m4.ValueSet(1, 1, new Complex(-1.4, 5.4));
            m4.ValueSet(2, 0, new Complex(2.34, -Math.PI));
            m4.ValueSet(2, 1, new Complex(4.1, -2.8));

            MatrixComplex m5 = new MatrixComplex(2, 5);

            m5.ValueSet(0, 0, new Complex(-1.2, 2.8));
            m5.ValueSet(0, 1, new Complex(-7.1, 4.2));
            m5.ValueSet(0, 2, new Complex(1.24, -3.2));
            m5.ValueSet(0, 3, new Complex(4.1, -2.3));
            m5.ValueSet(0, 4, new Complex(-3.2, 2.2));
            m5.ValueSet(1, 0, new Complex(-0.5, 1.1));
            m5.ValueSet(1, 1, new Complex(-0.7, 4.1));
            m5.ValueSet(1, 2, new Complex(-1.2, 4.5));
            m5.ValueSet(1, 3, new Complex(-8.9, 10.1));
            m5.ValueSet(1, 4, new Complex(-1.1, -1.1));

            Log.Info("Matrix a:\r\n" + m4.ToString());
            Log.Info("Matrix b:\r\n" + m5.ToString());

            // A 3 x 2 matrix times a 2 x 5 matrix gives a 3 x 5 result.
            MatrixComplex m6 = m4 * m5;

            Log.Info("Matrix c = a * b:\r\n" + m6.ToString());

            MatrixComplex m7 = 0.2 * m6;
            Log.Info("Matrix d = 0.2 * c:\r\n" + m7.ToString());

            MatrixComplex m8 = m6 / -0.7;
            Log.Info("Matrix e = c / -0.7:\r\n" + m8.ToString());

            MatrixComplex m9 = new MatrixComplex(3, 3);

            m9.ValueSet(0, 0, new Complex(0.2, -1.2));
            m9.ValueSet(0, 1, new Complex(1.1, -0.9));
            m9.ValueSet(0, 2, new Complex(-0.9, 1.2));
            m9.ValueSet(1, 0, new Complex(-1.1, 0.9));
            m9.ValueSet(1, 1, new Complex(4.3, 1.24));
            m9.ValueSet(1, 2, new Complex(4.3, 1.1));
            m9.ValueSet(2, 0, new Complex(2.2, 1.2));
            m9.ValueSet(2, 1, new Complex(4.5, -0.9));
            m9.ValueSet(2, 2, new Complex(1.2, 1.09));

            Log.Info("Matrix f:\r\n" + m9.ToString());

            MatrixComplex m10 = m9.Inverse();
            Log.Info("Matrix g = f^(-1):\r\n" + m10.ToString());

            Log.Info("Matrix g * f = \r\n" + (m10 * m9).ToString());

            MatrixComplex m11 = new MatrixComplex(500, 500);

            Log.Info("Matrix h = 500 x 500 matrix.");

            Log.TimerEnter("h.RandomizeMe()", "");
            m11.RandomizeMe();
            Log.TimerLeave("h.RandomizeMe()", "");

            Log.TimerEnter("h.Inverse()", "");
            MatrixComplex m12 = m11.Inverse();
            Log.TimerLeave("h.Inverse()", "");

            Log.TimerEnter("h.Operator *=()", "");
            // The compound assignment uses the binary * operator, so m11 is replaced by a newly
            // allocated product rather than being updated in place.
            m11 *= m12;
            Log.TimerLeave("h.Operator *=()", "");

            Complex[] v = m11.Values;
            bool identity = true;

            // Only the diagonal is tested: each entry must have a real part within 1e-6 of 1 and
            // an imaginary part within 1e-6 of 0. Off-diagonal entries are not examined.
            for (int i = 0; i < m11.NRows; i++)
            {
                if ((Math.Abs(v[i * m11.NCols + i].Re - 1) > 1e-6) | (Math.Abs(v[i * m11.NCols + i].Im) > 1e-6))
                {
                    identity = false;
                    break;
                }
            }

            Log.Info("Is h identity matrix? = " + identity.ToString() + "\r\n");

            VectorNComplex v1 = new VectorNComplex(3);

            v1.ValueSet(0, new Complex(3, 4));
            v1.ValueSet(1, new Complex(-1.9, 0.3));
            v1.ValueSet(2, new Complex(-5, 2.5));

            Log.Info("Vector j = \r\n" + v1.ToString());

            // A 3 x 3 matrix times a 3-element vector gives a new 3-element vector, which replaces
            // v1.
            v1 = m9 * v1;

            Log.Info("f * j = \r\n" + v1.ToString());
        }
        #endregion
    }
}
