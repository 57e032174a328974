/*
 * Implements a dense matrix of doubles kept in one row-major array, with element (i, j) at index
 * i*nCols + j. Arithmetic, transpose, identity and random fill are done in managed loops.
 * Inversion, linear solving and eigen decomposition are passed to native entry points, and
 * SysUtils.Is32b picks the x86 or x64 export on each call. Every native call takes raw arrays in
 * that same row-major layout. Test runs the operations in order and logs the results through Log.
 */
using System;
using System.Runtime.InteropServices;
using Zalvevex.WIF;

namespace Zalvevex.WIF {
	/// <summary>
	/// Values, the two-argument constructor and the native calls share the backing array with the
	/// caller, so anything they write changes the matrix in place.
	/// </summary>
	public class Matrix {
		private int _nRows;
		private int _nCols;
		/// <summary>
		/// Holds nRows*nCols entries in row-major order; for a 3 x 2 matrix, element (2, 1) sits at
		/// 2*2 + 1 = 5.
		/// </summary>
		private double[] _vals = new double[0];

		/// <summary>
		/// ExactSpelling makes the runtime look up these exact export names with no suffix. Cdecl
		/// must match how the native functions were exported, or the stack is unbalanced after each
		/// call.
		/// </summary>
		[DllImport("vxl_wrapper_Win32_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_solve_linear_system_x86(int nRows, int nCols, double[] aMatrix,
			double[] bMatrix, double[] xMatrix);

		[DllImport("vxl_wrapper_Win32_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_matrix_invert_x86(int nRowsCols, double[] matrix);

		[DllImport("vxl_wrapper_Win32_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_real_eigensystem_x86(int nRowsCols, double[] matrix,
			double[] eigenVectorsRe, double[] eigenVectorsIm, double[] eigenValuesRe,
			double[] eigenValuesIm);

		[DllImport("vxl_wrapper_Win32_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_symmetric_eigensystem_x86(int nRowsCols, double[] matrix,
			double[] eigenvectors, double[] eigenvalues);

		/// <summary>
		/// These x64 imports mirror the four x86 imports above; the two sets differ only in the
		/// library file and the name suffix.
		/// </summary>
		[DllImport("vxl_wrapper_x64_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_solve_linear_system_x64(int nRows, int nCols, double[] aMatrix,
			double[] bMatrix, double[] xMatrix);

		[DllImport("vxl_wrapper_x64_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_matrix_invert_x64(int nRowsCols, double[] matrix);

		[DllImport("vxl_wrapper_x64_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_real_eigensystem_x64(int nRowsCols, double[] matrix,
			double[] eigenVectorsRe, double[] eigenVectorsIm, double[] eigenValuesRe,
			double[] eigenValuesIm);

		[DllImport("vxl_wrapper_x64_Release.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void vxlw_symmetric_eigensystem_x64(int nRowsCols, double[] matrix,
			double[] eigenvectors, double[] eigenvalues);

		/// <summary>
		/// Returns the live backing array, not a copy, so writes through it change the matrix.
		/// </summary>
		public double[] Values {
			get { return this._vals; }
		}

		/// <summary>
		/// No bounds check on i or j beyond the array's own; an out-of-range j can read an element
		/// from another row without throwing.
		/// </summary>
		public double ValueGet(int i, int j) {
			return this._vals[i*this._nCols + j];
		}

		public void ValueSet(int i, int j, double NewValue) {
			this._vals[i*this._nCols + j] = NewValue;
		}

		public int NRows {
			get { return this._nRows; }
		}

		public int NCols {
			get { return this._nCols; }
		}

		public Matrix(int nRows, int nCols) {
			this._nRows = nRows;
			this._nCols = nCols;
			this._vals = new double[this._nRows*this._nCols];
		}

		/// <summary>
		/// Stores vals by reference and does not check that its length equals nRows*nCols.
		/// </summary>
		public Matrix(int nRows, int nCols, double[] vals) {
			this._nRows = nRows;
			this._nCols = nCols;
			this._vals = vals;
		}

		/// <summary>
		/// Array.Clone copies the doubles, so the clone and the original can then be changed
		/// independently.
		/// </summary>
		public Matrix Clone() {
			return new Matrix(this._nRows, this._nCols, (double[]) this._vals.Clone());
		}

		public void InvertMe() {
			if (this._nRows != this._nCols) {
				throw new Exception("Matrix must be square.");
			}
			// The matrix goes to native code as its own array, so the result replaces this
			// matrix's values.
			if (SysUtils.Is32b())
				vxlw_matrix_invert_x86(this._nRows, this._vals);
			else
				vxlw_matrix_invert_x64(this._nRows, this._vals);
		}

		public Matrix Inverse() {
			if (this._nRows != this._nCols) {
				throw new Exception("Matrix must be square.");
			}
			// Copying first means the native routine writes into the copy and this matrix keeps
			// its values.
			double[] matrix = (double[]) this._vals.Clone();
			if (SysUtils.Is32b())
				vxlw_matrix_invert_x86(this._nRows, matrix);
			else
				vxlw_matrix_invert_x64(this._nRows, matrix);
			return new Matrix(this._nRows, this._nCols, matrix);
		}

		/// <summary>
		/// Builds the transposed layout in a new array and then swaps the dimensions, so rows and
		/// columns stay consistent with the new order.
		/// </summary>
		public void TransposeMe() {
			double[] newVals = new double[this._vals.Length];

			for (int j = 0; j < this._nCols; j++) {
				for (int i = 0; i < this._nRows; i++) {
					// Element (i, j) of an R x C matrix moves to (j, i) of a C x R matrix; for a 2
					// x 3 source, (0, 2) at index 2 moves to 2*2 + 0 = 4.
					newVals[j*this._nRows + i] = this._vals[i*this._nCols + j];
				}
			}

			this._vals = new double[0];
			this._vals = newVals;
			// The swap must come after the copy, because the loop above indexes with the old
			// dimensions.
			MathUtils.Swap(ref this._nRows, ref this._nCols);
		}

		/// <summary>
		/// Same index mapping as TransposeMe, but the result goes into a new matrix and this one is
		/// left unchanged.
		/// </summary>
		public Matrix Transpose() {
			Matrix m = new Matrix(this._nCols, this._nRows);

			for (int j = 0; j < this._nCols; j++) {
				for (int i = 0; i < this._nRows; i++) {
					m._vals[j*this._nRows + i] = this._vals[i*this._nCols + j];
				}
			}
			return m;
		}

		/// <summary>
		/// Writes every entry, so whatever was in the matrix before is overwritten; k walks the
		/// array in row-major order.
		/// </summary>
		public void IdentityMe() {
			if (this._nRows != this._nCols) {
				throw new Exception("Matrix is not a square matrix.");
			}
			int k = 0;
			for (int i = 0; i < this._nRows; i++) {
				for (int j = 0; j < this._nCols; j++) {
					if (i == j) {
						this._vals[k] = 1;
					} else {
						this._vals[k] = 0;
					}
					k++;
				}
			}
		}

		/// <summary>
		/// Only the size of this matrix is used; its values are ignored.
		/// </summary>
		public Matrix Identity() {
			if (this._nRows != this._nCols) {
				throw new Exception("Matrix is not a square matrix.");
			}
			Matrix m = new Matrix(this._nRows, this.NCols);
			int k = 0;
			for (int i = 0; i < this._nRows; i++) {
				for (int j = 0; j < this._nCols; j++) {
					if (i == j) {
						m._vals[k] = 1;
					} else {
						m._vals[k] = 0;
					}
					k++;
				}
			}
			return m;

		}

		public void RandomizeMe() {
			RandomizeMe(-1.0, 1.0);
		}

		/// <summary>
		/// Each entry is min + u*(max - min), with u from NextDouble in [0, 1); with min -1 and max
		/// 1, u = 0.25 gives -0.5. A new Random is made on every call.
		/// </summary>
		public void RandomizeMe(double min, double max) {
			Random rand = new Random();

			int index = 0;
			double range = max - min;

			for (int i = 0; i < this._nRows; i++) {
				for (int j = 0; j < this._nCols; j++) {
					this._vals[index] = min + rand.NextDouble()*range;
					index++;
				}
			}
		}

		public Matrix Randomize() {
			return Randomize(-1.0, 1.0);
		}

		/// <summary>
		/// Same formula as RandomizeMe(min, max), written into a new matrix of the same size; this
		/// matrix is unchanged.
		/// </summary>
		public Matrix Randomize(double min, double max) {
			Matrix m = new Matrix(this._nRows, this._nCols);
			Random rand = new Random();

			int index = 0;
			double range = max - min;

			for (int i = 0; i < m._nRows; i++) {
				for (int j = 0; j < m._nCols; j++) {
					m._vals[index] = min + rand.NextDouble()*range;
					index++;
				}
			}
			return m;
		}

		/// <summary>
		/// Requires a square matrix that is symmetric within 1e-5 per entry pair. Eigenvector i is
		/// read from row i of the native output, and eigenvalues[i] is its matching value.
		/// </summary>
		public void EigensystemSymmetric(out VectorN[] eigenvectors, out double[] eigenvalues) {
			if ((this._nRows != this._nCols)) {
				throw new ArgumentException("Matrix must be square.");
			}
			// Check if it's really symmetric.
			for (int i = 0; i < this._nRows; i++) {
				// Starting j at i + 1 compares each pair above the diagonal with its mirror once
				// and skips the diagonal.
				for (int j = (i + 1); j < this._nCols; j++) {
					int ij = (i*this._nCols + j);
					int ji = (j*this._nCols + i);
					if ((System.Math.Abs((this._vals[ij] - this._vals[ji])) > 1e-05)) {
						throw new ArgumentException("Matrix is not symmetric.");
					}
				}
			}
			// Output buffers are sized before the native call: n*n for the vectors and n for the
			// values.
			double[] outVectors = new double[this._nRows*this._nCols];
			eigenvalues = new double[this._nRows];

			if (SysUtils.Is32b())
				vxlw_symmetric_eigensystem_x86(this._nRows, this._vals, outVectors, eigenvalues);
			else
				vxlw_symmetric_eigensystem_x64(this._nRows, this._vals, outVectors, eigenvalues);

			// Each eigenvector is copied out of row i of the flat output into its own VectorN.
			eigenvectors = new VectorN[this._nRows];
			for (int i = 0; i < this._nRows; i++) {
				eigenvectors[i] = new VectorN(this._nCols);
				double[] vectorValues = eigenvectors[i].Values;
				for (int j = 0; j < this._nCols; j++) {
					vectorValues[j] = outVectors[i*this._nCols + j];
				}
			}
		}

		/// <summary>
		/// Any arrays passed in through the ref parameters are not read; both are replaced with new
		/// arrays of length nRows. Real and imaginary parts come back from native code in separate
		/// row-major buffers and are joined into Complex values.
		/// </summary>
		public void EigensystemReal(ref VectorNComplex[] eigenvectors, ref Complex[] eigenvalues) {
			if ((this._nRows != this._nCols)) {
				throw new ArgumentException("Matrix must be square.");
			}
			double[] outVectorsReal = new double[this._nRows*this._nCols];
			double[] outVectorsImaginary = new double[this._nRows*this._nCols];
			double[] eigenvaluesReal = new double[this._nRows];
			double[] eigenvaluesIm = new double[this._nRows];

			if (SysUtils.Is32b())
				vxlw_real_eigensystem_x86(this._nRows, this._vals, outVectorsReal, outVectorsImaginary, eigenvaluesReal,
					eigenvaluesIm);
			else
				vxlw_real_eigensystem_x64(this._nRows, this._vals, outVectorsReal, outVectorsImaginary, eigenvaluesReal,
					eigenvaluesIm);

			// Every VectorNComplex is created before the fill loop below writes into its Values by
			// index.
			eigenvectors = new VectorNComplex[this._nRows];
			eigenvalues = new Complex[this._nRows];
			for (int i = 0; (i < eigenvectors.Length); i++) {
				eigenvectors[i] = new VectorNComplex(this._nRows);
			}

			for (int i = 0; (i < this._nRows); i++) {
				for (int j = 0; (j < this._nCols); j++) {
					eigenvectors[i].Values[j] = new Complex(outVectorsReal[(i*this._nCols + j)],
						outVectorsImaginary[(i*this._nCols + j)]);
				}

				eigenvalues[i] = new Complex(eigenvaluesReal[i], eigenvaluesIm[i]);
			}
		}

		/// <summary>
		/// Solves for x in this * x = b. x is sized from the column count, and bMatrix is not
		/// checked against the row count before its array is passed on.
		/// </summary>
		public Matrix SolveLinearSystem(Matrix bMatrix) {
			Matrix xMatrix = new Matrix(this.NCols, 1);

			if (SysUtils.Is32b())
				vxlw_solve_linear_system_x86(this.NRows, this.NCols, this.Values, bMatrix.Values, xMatrix.Values);
			else
				vxlw_solve_linear_system_x64(this.NRows, this.NCols, this.Values, bMatrix.Values, xMatrix.Values);
			return xMatrix;
		}

		/// <summary>
		/// Accepts only a 3 x 1 column; a 1 x 3 row is rejected, though it holds the same three
		/// values.
		/// </summary>
		public Vector3 ToVector3() {
			if ((this._nRows != 3) || (this._nCols != 1)) {
				throw (new Exception("Cannot convert Matrix to Vector3."));
			}
			return new Vector3(this.Values[0], this.Values[1], this.Values[2]);
		}

		public override string ToString() {
			int index = 0;

			string s = "";
			for (int i = 0; i < this._nRows; i++) {
				for (int j = 0; j < this._nCols; j++) {
					// Each entry is right-aligned in 8 characters with three decimals, so 3.14159
					// prints as "   3.142". The number is formatted with the current culture, and
					// each row ends with CRLF.
					s = (s + string.Format("{0,8:###0.000} ", this._vals[index]));
					index++;
				}
				s = (s + "\r\n");
			}
			return s;
		}

		/// <summary>
		/// Standard product: an R x K matrix times a K x C matrix gives R x C; for example, 3 x 2
		/// times 2 x 5 gives 3 x 5.
		/// </summary>
		public static Matrix operator *(Matrix a, Matrix b) {
			if (a._nCols != b._nRows) {
				throw new Exception("Matrix a must have same number of columns as there rows in matrix b.");
			}
			Matrix m = new Matrix(a._nRows, b._nCols);

			int index = 0;
			for (int i = 0; i < m._nRows; i++) {
				for (int j = 0; j < m._nCols; j++) {
					for (int k = 0; k < a._nCols; k++) {
						// The += relies on the new matrix starting at zero, since the constructor
						// allocates a zeroed array.
						m._vals[index] += a._vals[(i*a._nCols + k)]*b._vals[(k*b._nCols + j)];
					}
					index++;
				}
			}
			return m;
		}

		/// <summary>
		/// Scales every entry by f into a new matrix; the operand is left unchanged.
		/// </summary>
		public static Matrix operator *(double f, Matrix a) {
			Matrix m = new Matrix(a._nRows, a._nCols);

			int index = 0;
			for (int i = 0; i < m._nRows; i++) {
				for (int j = 0; j < m._nCols; j++) {
					m._vals[index] = (f*a._vals[(i*a._nCols + j)]);
					index++;
				}
			}
			return m;
		}

		/// <summary>
		/// Only the column count is checked; each row i adds its dot product with v into
		/// rVector[i].
		/// </summary>
		public static Vector3 operator *(Matrix m, Vector3 v) {
			if (m._nCols != 3) {
				throw new ArgumentException("Vector must have same number of elements as columns in matrix.");
			}
			Vector3 rVector = new Vector3();
			double[] matValues = m.Values;
			for (int i = 0; i < m._nRows; i++) {
				for (int j = 0; j < m._nCols; j++) {
					rVector[i] += matValues[i*m._nCols + j]*v[j];
				}
			}
			return rVector;
		}

		/// <summary>
		/// Result entry i is the dot product of row i with v, so the result has nRows elements.
		/// </summary>
		public static VectorN operator *(Matrix m, VectorN v) {
			if ((m._nCols != v.NElements)) {
				throw new ArgumentException("Vector must have same number of elements as columns in matrix.");
			}
			VectorN rVector = new VectorN(m._nRows);
			double[] matValues = m.Values;
			double[] vectorValues = v.Values;
			double[] rvalues = rVector.Values;
			for (int i = 0; (i < m._nRows); i++) {
				for (int j = 0; (j < m._nCols); j++) {
					rvalues[i] += (matValues[(i*m._nCols + j)]*vectorValues[j]);
				}
			}
			return rVector;
		}

		/// <summary>
		/// Treats a as a row vector: entry j of the result is the sum over i of a[i]*b(i, j),
		/// giving nCols elements.
		/// </summary>
		public static VectorN operator *(VectorN a, Matrix b) {
			if ((a.NElements != b.NRows)) {
				throw new ArgumentException("Vector must have same number of elements as rows in matrix.");
			}
			VectorN rVector = new VectorN(b._nCols);
			double[] aValues = a.Values;
			double[] bValues = b.Values;
			double[] rValues = rVector.Values;
			for (int j = 0; j < rVector.NElements; j++) {
				for (int i = 0; i < b._nRows; i++) {
					rValues[j] += aValues[i]*bValues[(i*b._nCols + j)];
				}
			}
			return rVector;
		}

		/// <summary>
		/// Division follows IEEE rules, so f = 0 gives infinities or NaN rather than an exception.
		/// </summary>
		public static Matrix operator /(Matrix a, double f) {
			Matrix m = new Matrix(a._nRows, a._nCols);

			int index = 0;
			for (int i = 0; i < m._nRows; i++) {
				for (int j = 0; j < m._nCols; j++) {
					m._vals[index] = a._vals[(i*a._nCols + j)]/f;
					index++;
				}
			}
			return m;
		}

		/// <summary>
		/// Both operands share the same row-major layout, so one running index lines up matching
		/// entries.
		/// </summary>
		public static Matrix operator +(Matrix a, Matrix b) {
			if ((a._nRows != b._nRows) || (a._nCols != b._nCols)) {
				throw new Exception("Matrix a must have same number of rows and columns as matrix b.");
			}
			Matrix m = new Matrix(a._nRows, a._nCols);

			int index = 0;
			for (int i = 0; i < m._nRows; i++) {
				for (int j = 0; j < m._nCols; j++) {
					m._vals[index] = (a._vals[index] + b._vals[index]);
					index++;
				}
			}
			return m;
		}

		public static Matrix operator -(Matrix a, Matrix b) {
			if ((a._nRows != b._nRows) || (a._nCols != b._nCols)) {
				throw new Exception("Matrix a must have same number of rows and columns as matrix b.");
			}
			Matrix m = new Matrix(a._nRows, a._nCols);

			int index = 0;
			for (int i = 0; (i < m._nRows); i++) {
				for (int j = 0; (j < m._nCols); j++) {
					m._vals[index] = (a._vals[index] - b._vals[index]);
					index++;
				}
			}
			return m;
		}

		/// <summary>
		/// Each step logs its result for inspection. Pass or fail is decided only for the 500 x 500
		/// inverse check and the symmetric eigen check.
		/// </summary>
		public static void Test() {
			Matrix m = new Matrix(10, 10);
			Log.Info(("Zero 10 x 10 matrix:\r\n" + m.ToString()));
			m.IdentityMe();
			Log.Info(("Identity 10 x 10 matrix:\r\n" + m.ToString()));
			m.RandomizeMe();
			Log.Info(("Random 10 x 10 matrix:\r\n" + m.ToString()));
			m.TransposeMe();
			Log.Info(("Transpose: \r\n" + m.ToString()));
			m = new Matrix(5, 3);
			m.RandomizeMe();
			Log.Info(("Random 5 x 3 matrix:\r\n" + m.ToString()));
			m.TransposeMe();
			Log.Info(("Transpose:\r\n" + m.ToString()));
			Matrix m4 = new Matrix(3, 2);
			m4.ValueSet(0, 0, 4);
			m4.ValueSet(0, 1, 3);
			m4.ValueSet(1, 0, 8);
			m4.ValueSet(1, 1, -2.3);
			m4.ValueSet(2, 0, -10);
			m4.ValueSet(2, 1, 3.141592653589793);
			Matrix m5 = new Matrix(2, 5);
			m5.ValueSet(0, 0, -3.2);
			m5.ValueSet(0, 1, 2.8);
			m5.ValueSet(0, 2, 3);
			m5.ValueSet(0, 3, -0.9);
			m5.ValueSet(0, 4, 5.2);
			m5.ValueSet(1, 0, -3.141592653589793);
			m5.ValueSet(1, 1, 0.2);
			m5.ValueSet(1, 2, 2.1);
			m5.ValueSet(1, 3, -0.9);
			m5.ValueSet(1, 4, 12);
			Log.Info(("Matrix a:\r\n" + m4.ToString()));
			Log.Info(("Matrix b:\r\n" + m5.ToString()));
			Matrix m6 = (m4*m5);
			Log.Info(("Matrix c = a * b:\r\n" + m6.ToString()));
			Matrix m7 = (0.2*m6);
			Log.Info(("Matrix d = 0.2 * c:\r\n" + m7.ToString()));
			Matrix m8 = (m6/-0.7);
			Log.Info(("Matrix e = c / -0.7:\r\n" + m8.ToString()));
			Matrix m9 = new Matrix(3, 3);
			m9.ValueSet(0, 0, 10);
			m9.ValueSet(0, 1, 3);
			m9.ValueSet(0, 2, -8);
			m9.ValueSet(1, 0, -2.5);
			m9.ValueSet(1, 1, -12);
			m9.ValueSet(1, 2, 9.2);
			m9.ValueSet(2, 0, 2.3);
			m9.ValueSet(2, 1, -0.9);
			m9.ValueSet(2, 2, 4.3);
			Log.Info(("Matrix f:\r\n" + m9.ToString()));
			Matrix m10 = m9.Inverse();
			Log.Info(("Matrix g = f^(-1):\r\n" + m10.ToString()));
			Log.Info(("Matrix g * f = \r\n" + ((m10*m9).ToString())));
			Matrix m11 = new Matrix(500, 500);
			Log.Info("Matrix h = 500 x 500 matrix.");
			Log.TimerEnter("h.RandomizeMe()", "");
			m11.RandomizeMe();
			Log.TimerLeave("h.RandomizeMe()", "");
			Log.TimerEnter("h.Inverse()", "");
			Matrix m12 = m11.Inverse();
			Log.TimerLeave("h.Inverse()", "");
			Log.TimerEnter("h.Operator *=()", "");
			// h times its inverse should be the identity; the check below looks only at the
			// diagonal, with a tolerance of 1e-6.
			m11 *= m12;
			Log.TimerLeave("h.Operator *=()", "");
			double[] hMatrix = m11.Values;
			bool isIdentity = true;
			for (int i = 0; i < m11.NRows; i++) {
				if ((System.Math.Abs((hMatrix[(i*m11.NCols + i)] - 1)) > 1e-06)) {
					isIdentity = false;
					break;
				}
			}
			Log.Info(("Is h identity matrix? = " + (isIdentity.ToString() + "\r\n")));
			VectorN j = new VectorN(3);
			j.ValueSet(0, 3);
			j.ValueSet(1, 2);
			j.ValueSet(2, -4);
			Log.Info(("Vector j = \r\n" + j.ToString()));
			j = (m9*j);
			Log.Info(("f * j = \r\n" + j.ToString()));
			Log.Info("Symmetric eigensystem test: \r\n");
			Matrix k = new Matrix(500, 500);
			k.RandomizeMe();
			// Copies each entry above the diagonal to its mirror below, which makes k symmetric so
			// that EigensystemSymmetric accepts it.
			for (int i = 0; i < k.NRows; i++) {
				for (int col = (i + 1); col < k.NCols; col++) {
					k.ValueSet(col, i, k.ValueGet(i, col));
				}
			}
			VectorN[] eigenvectors;
			double[] eigenvalues;
			Log.TimerEnter("Matrix.SymmetricEigensystem()", "");
			k.EigensystemSymmetric(out eigenvectors, out eigenvalues);
			Log.TimerLeave("Matrix.SymmetricEigensystem()", "");
			// For a true eigenpair, k*v = lambda*v, so dividing k*v by lambda should give v back
			// within 1e-6 per element.
			VectorN[] reconstructed = new VectorN[eigenvectors.Length];
			for (int i = 0; i < eigenvectors.Length; i++) {
				reconstructed[i] = k*eigenvectors[i];
				for (int index = 0; (index < eigenvectors[i].NElements); index++) {
					reconstructed[i].Values[index] = (reconstructed[i].Values[index]/eigenvalues[i]);
				}
			}

			bool pass = true;
			for (int i = 0; i < eigenvectors.Length; i++) {
				VectorN difference = (eigenvectors[i] - reconstructed[i]);
				for (int index = 0; index < difference.Values.Length; index++) {
					if ((System.Math.Abs(difference.Values[index]) > 1e-06)) {
						pass = false;
						break;
					}
				}
				if (!pass) {
					break;
				}
			}

			Log.Info(("Pass? = " + (pass.ToString() + "\r\n")));
			Log.Info("Real eigensystem test: \r\n");
			Matrix l = new Matrix(4, 4);
			l.RandomizeMe(-3, 3);
			Log.Info(("Matrix l:\r\n" + l.ToString() + "\r\n"));
			VectorNComplex[] lEigenvectors = null;
			Complex[] lEigenvalues = null;
			l.EigensystemReal(ref lEigenvectors, ref lEigenvalues);
			// Copies l into a complex matrix with zero imaginary parts so it can be multiplied by
			// the complex eigenvectors.
			MatrixComplex lc = new MatrixComplex(l.NRows, l.NCols);
			for (int i = 0; i < l.NRows; i++) {
				for (int col = 0; col < l.NCols; col++) {
					lc.Values[(i*l.NRows + col)] = new Complex(l.Values[(i*l.NRows + col)], 0);
				}
			}

			// Puts eigenvector i into column i of mc, so that lc*mc scales each column by its own
			// eigenvalue.
			MatrixComplex mc = new MatrixComplex(l.NRows, l.NCols);
			for (int i = 0; i < mc.NRows; i++) {
				for (int row = 0; row < mc.NCols; row++) {
					mc.Values[(row*mc.NRows + i)] = lEigenvectors[i].Values[row];
				}
			}

			Log.Info(("Matrix lc (l as a complex matrix):\r\n" + lc.ToString() + "\r\n"));
			Log.Info(("Matrix mc (eigenvectors in columns):\r\n" + mc.ToString() + "\r\n"));
			Log.Info("Eigenvalues:\r\n");
			string s = "";
			// Joins all eigenvalues but the last with ", ", then adds the last; lEigenvalues must
			// hold at least one element.
			for (int i = 0; i <= ((lEigenvalues.Length - 1) - 1); i++) {
				s = (s + (lEigenvalues[i].ToString() + ", "));
			}
			s = (s + lEigenvalues[(lEigenvalues.Length - 1)].ToString());
			Log.Info((s + "\r\n"));
			MatrixComplex lcTimesMc = (lc*mc);
			Log.Info(("Matrix lc * mc:\r\n" + (lcTimesMc.ToString() + "\r\n")));
			for (int i = 0; i < lcTimesMc.NRows; i++) {
				for (int col = 0; col < lcTimesMc.NCols; col++) {
					// Dividing column col by eigenvalue col should reproduce mc when the
					// eigenpairs are correct.
					lcTimesMc.Values[(i*lcTimesMc.NCols + col)] = (lcTimesMc.Values[(i*lcTimesMc.NCols + col)]/lEigenvalues[col]);
				}
			}
			Log.Info(("Matrix lc * mc / eigenValues:\r\n" + (lcTimesMc.ToString() + "\r\n")));
		}
	}
}
