using System;

namespace Zalvevex.WIF
{
	/// <summary>
	/// Real vector backed by a double array. Length is fixed at construction; arithmetic operators
	/// and Normalize return new vectors, while the ...Me methods change this one in place.
	/// </summary>
	[Serializable]
	public class VectorN
	{
		/// <summary>Vector values</summary>
		public double[] Values
		{
			// Returns the backing array itself, so writes through it change this vector.
			get { return _vals;}
		}
		/// <summary>Returns the vector value</summary>
		/// <param name="i">Vector element index</param>
		/// <returns>The value of the vector element</returns>
		public double ValueGet(int i)
		{
			return _vals[i];
		}
		/// <summary>Sets the vector value</summary>
		/// <param name="i">Vector element index</param>
		/// <param name="value">The value of the vector element</param>
		public void ValueSet(int i, double value)
		{
			// No bounds check beyond the array's own; an index outside 0..NElements-1 throws
			// IndexOutOfRangeException.
			_vals[i] = value;
		}
		/// <summary>Find the vector's length</summary>
		public double Length { 
			get {
				// Euclidean norm, for example (3, 4) gives sqrt(9 + 16) = 5. An empty vector gives
				// 0.
				double l = 0;
				for (int i = 0; i < _vals.Length; ++i)
				{
					l += _vals[i] * _vals[i];
				}
				return Math.Sqrt(l);
			}
		}
		/// <summary>Find the vector's length squared</summary>
		public double LengthSquared {
			get 
			{
				// Same sum as Length without the square root, for example (3, 4) gives 25.
				double l = 0;
				for (int i = 0; i < _vals.Length; ++i)
				{
					l += _vals[i] * _vals[i];
				}
				return l;
		}
		}
		/// <summary>Returns the number of elements in this vector</summary>
		public int NElements
		{
			get { return _vals.Length; }
		}
		/// <summary>Vector values</summary>
		private double[] _vals = new double[0];
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nElements">The number of elements in this vector</param>
		public VectorN(int nElements)
		{
			_vals = new double[nElements];
		}
		public VectorN(double[] vals)
		{
			// Wraps the caller's array without copying, so later changes to that array show up in
			// this vector.
			_vals = vals;
		}
		/// <summary>
		/// Clone the vector
		/// </summary>
		/// <returns>A copy of the vector</returns>
		public VectorN Clone()
		{
			// The array is copied, so the clone and the original no longer share values.
			return new VectorN(((double[])_vals.Clone()));
		}
		/// <summary>
		/// Normalize the vector
		/// </summary>
		public void NormalizeMe() 
		{
			double dLength = Length;
			// Only an exact zero length is rejected; a very short vector still divides and may
			// produce large or non-finite values.
			if (dLength == 0.0)
			{
				throw new Exception("Zero vector cannot be normalized.");
			}
			for (int i = 0; i < _vals.Length; ++i)
			{
				_vals[i] = _vals[i] / dLength;
			}
		}
		/// <summary>
		/// Normalize the vector
		/// </summary>
		public VectorN Normalize() 
		{
			double dLength = Length;
			if (dLength == 0.0)
			{
				throw new Exception("Zero vector cannot be normalized.");
			}
			VectorN NewVector = new VectorN(this.NElements);
			for (int i = 0; i < _vals.Length; ++i)
			{
				// The result is a new vector; this one keeps its length.
				NewVector._vals[i] = _vals[i] / dLength;
			}
			return NewVector;
		}
		/// <summary>
		/// Converts this vector into a matrix where the elements are on the first column as though it's a matrix with N rows and 1 column
		/// </summary>
		/// <returns>[N X 1] Matrix</returns>
		public Matrix ToMatrix() 
		{
			Matrix m = new Matrix(NElements, 1);
			double[] m_vals = m.Values;
			for (int i = 0; i < _vals.Length; ++i)
			{
				m_vals[i] = _vals[i];
			}
			return m;
		}
		/// <summary>
		/// Converts this vector to a Matrix where the elements are repeated in the colums. The number of rows in the matrix will be the same as the number of elements in this vector.
		/// </summary>
		/// <param name="nCols">The number of columns</param>
		/// <returns>Matrix</returns>
		public Matrix ToMatrix(int nCols)
		{
			Matrix NewMatrix = new Matrix(NElements, nCols);
			double[] m_vals = NewMatrix.Values;
			for (int i = 0; i < _vals.Length; ++i)
			{
				for (int c = 0; c < nCols; ++c)
				{					
					// Row-major layout: row i holds element i repeated nCols times, for example
					// (1, 2) with nCols 3 gives rows 1 1 1 and 2 2 2.
					m_vals[i * nCols + c] = _vals[i];
				}
			}
			return NewMatrix;
		}
		/// <summary>
		/// Converts this array of vectors to a matrix where the vectors are the colmns .
		/// </summary>
		/// <returns>Matrix</returns>
		public static Matrix ToMatrix(VectorN[] vecs)
		{
			// The row count comes from the first vector, so every vector needs at least that many
			// elements; an empty array throws on vecs[0].
			Matrix NewMatrix = new Matrix(vecs[0].NElements, vecs.Length);
			for (int r = 0; r < NewMatrix.NRows; ++r)
			{
				for (int c = 0; c < NewMatrix.NCols; ++c)
				{					
					NewMatrix.Values[r * NewMatrix.NCols + c] = vecs[c].Values[r];
				}
			}
			return NewMatrix;
		}

		/// <summary>
		/// Randomize this vector
		/// </summary>
		public void RandomizeMe()
		{
			RandomizeMe(-1, 1);
		}
		/// <summary>
		/// Randomize this vector
		/// </summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		public void RandomizeMe(double min, double max)
		{
			// A new Random per call is seeded from the clock, so calls made very close together
			// can fill vectors with the same sequence.
			System.Random r = new Random();
			for (int i = 0; i < _vals.Length; ++i)
			{
				// NextDouble is in [0, 1), so each value lies in [min, max); for example min -1
				// and max 1 spread values over [-1, 1).
				_vals[i] = min + (max - min) * r.NextDouble();
			}			
		}
		/// <summary>
		/// Randomize this vector
		/// </summary>
		public VectorN Randomize()
		{
			return Randomize(-1, 1);
		}
		/// <summary>
		/// Randomize this vector
		/// </summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		public VectorN Randomize(double min, double max)
		{
			System.Random r = new Random();
			VectorN NewVector = new VectorN(this.NElements);
			for (int i = 0; i < _vals.Length; ++i)
			{
				NewVector._vals[i] = min + (max - min) * r.NextDouble();
			}			
			return NewVector;
		}
		/// <summary>
		/// Calculate the mean of the input set of vectors
		/// </summary>
		/// <param name="vecs">vectos</param>
		/// <returns>mean</returns>
		public static VectorN Mean(VectorN[] vecs)
		{
			if (vecs == null || vecs.Length < 1)
			{
				throw new System.ArgumentException("Invalid number of vectors.");
			}
			// All vectors must match the first vector's length before anything is summed.
			int nElements = vecs[0].NElements;
			for (int i = 1; i < vecs.Length; ++i)
			{
				if (nElements != vecs[i].NElements)
				{
					throw new System.ArgumentException("All vectors do not have the same number of elements.");
				}
			}
			VectorN Mean = new VectorN(vecs[0].NElements);
			for (int v = 0; v < vecs.Length; ++v)
			{
				for (int ie = 0; ie < vecs[v].NElements; ++ie)
				{
					Mean.Values[ie] += vecs[v].Values[ie];
				}
			}
			for (int i = 0; i < Mean.NElements; ++i)
			{
				// Divides the summed elements by the vector count, for example (1, 2) and (3, 6)
				// give (2, 4).
				Mean.Values[i] /= vecs.Length;
			}
			return Mean;
		}

		/// <summary>Returns the string represenation of this vector</summary>
		/// <returns>String representation</returns>
		public string ToStr(string Separator, int significantDigits)
		{
			//if there are no elements, just return an empty string
			String v = "";
			//Create a string representation of this vector's values
			for (int i=0; i < _vals.Length; i++) 
			{
				int nDigits;
				//determine if this is an integer
				int decPart = (int)(_vals[i]>=0 ? (_vals[i] + 0.5) : (_vals[i] - 0.5));

				// Whole values are printed with the default ToString and no fixed decimal places.
				if (_vals[i]==decPart)
				{
					v = v + _vals[i].ToString();
				}
				else
				{
					//what is the whole number magnitude of this number? ie. log(312.23) = 2.49, so 
					//package it in a way that shows significantDigits. ie. 10^3 - 10^4 gives 2.4923x10^x
					int whole = (int)(Math.Floor(Math.Log10(Math.Abs(_vals[i]))) + 1);
					if (whole >= significantDigits) 
					{
						//if the whole number portion of this value is greater than the signiciant digits,
						//then just truncate this
						v = v + _vals[i].ToString("n0")+".";
					} 
					else 
					{
						//how many digits after the decimal point to display
						nDigits = -whole + significantDigits;
						v = v + _vals[i].ToString("n"+nDigits);
					}
				}
				
				//if this is not the last element, put the separator after this value.
				if (i<_vals.Length-1)
				{
					v = v + Separator;
				}
			}
			return v;			
		}

		/// <summary>
		/// ToString override
		/// </summary>
		/// <returns>The vector's string representation</returns>
		public override string ToString()
		{			
			// Two significant digits in parentheses, comma-separated.
			return "(" + ToStr(", ", 2) + ")";
		}
		/// <summary>
		/// Convet this to a Vector3
		/// </summary>
		/// <returns>Vector3 representation of this vector</returns>
		public Vector3 ToVector3()
		{
			// Passes the whole array; how Vector3 treats a length other than 3 is up to Vector3.
			return new Vector3(_vals);
		}
		/// <summary>Addition operator</summary>
		/// <param name="vec1">The first vector</param>
		/// <param name="vec2">The second vector</param>
		/// <returns>The sum of the two vectors</returns>
		public static VectorN operator+(VectorN vec1, VectorN vec2)
		{
			// Both operands must have the same number of elements; a null operand throws before
			// the check.
			if (vec1.NElements != vec2.NElements)
			{
				throw new System.Exception("Vectors must have same number of elements.");
			}
			VectorN v = new VectorN(vec1.NElements);
			for (int i = 0; i < v._vals.Length; ++i)
			{
				v._vals[i] = vec1._vals[i] + vec2._vals[i];
			}
			return v;
		}
		/// <summary>Subtraction operator</summary>
		/// <param name="vec1">The first vector</param>
		/// <param name="vec2">The second vector</param>
		/// <returns>The difference between the two vectors</returns>
		public static VectorN operator-(VectorN vec1, VectorN vec2)
		{
			if (vec1.NElements != vec2.NElements)
			{
				throw new System.Exception("Vectors must have same number of elements.");
			}
			VectorN v = new VectorN(vec1.NElements);
			for (int i = 0; i < v._vals.Length; ++i)
			{
				v._vals[i] = vec1._vals[i] - vec2._vals[i];
			}
			return v;
		}
		/// <summary>Multiplication operator</summary>
		/// <param name="f">a coefficient</param>
		/// <param name="vec">A vector</param>
		/// <returns>The scaled vector</returns>
		public static VectorN operator*(double f, VectorN vec)
		{
			VectorN v = new VectorN(vec.NElements);
			for (int i = 0; i < vec._vals.Length; ++i)
			{
				v._vals[i] = f * vec._vals[i];
			}
			return v;
		}

		/// <summary>Vector/scalar division</summary>
		/// <param name="vec">A vector</param>
		/// <param name="f">a coefficient</param>
		/// <returns>The scaled vector</returns>
		public static VectorN operator/(VectorN vec, double f)
		{
			VectorN v = new VectorN(vec.NElements);
			for (int i = 0; i < vec._vals.Length; ++i)
			{
				// Dividing by zero does not throw for doubles; it gives infinities or NaN.
				v._vals[i] = vec._vals[i] / f;
			}
			return v;
		}


		/// <summary>
		/// Returns the dot product of two vectors
		/// </summary>
		/// <param name="vec">vector</param>
		/// <returns>dot product</returns>
		public double Dot(VectorN vec)
		{
			// Compares the two lengths; an empty vector with another empty vector passes and gives
			// 0.
			if (_vals.Length - 1 != vec._vals.Length - 1)
			{
				throw new System.Exception("Vectors are not of the same size.");
			}

			double d = 0;
			for (int i = 0; i < _vals.Length; ++i)	
			{
				d += _vals[i] * vec._vals[i];
			}
			return d;
		}

		/// <summary>
		/// Writes a sample run to the log: a zero vector, a random one, its normalised form and
		/// length near 1, and a dot product. For b and c it is -1 + 3 + 1.14 = 3.14.
		/// </summary>
		public static void Test()
		{
			VectorN v = new VectorN(10);
			Log.Info("Vector a:\r\n" + v.ToString() + "\r\n");

			v.RandomizeMe(-10,3);
			Log.Info("a.Randomize(): \r\n" + v.ToString() + "\r\n");

			v.NormalizeMe();
			Log.Info("a.Normalize(): \r\n" + v.ToString() + "\r\n");
			
			Log.Info("a.Length() = " + v.Length + "\r\n");
			VectorN b = new VectorN(3);
			b.ValueSet(0, 1);
			b.ValueSet(1, 3);
			b.ValueSet(2, 1);

			VectorN c = new VectorN(3);
			c.ValueSet(0, -1);
			c.ValueSet(1, 1);
			c.ValueSet(2, 1.14);
			Log.Info("Vector b:\r\n" + b.ToString() + "\r\n");
			Log.Info("Vector c:\r\n" + c.ToString() + "\r\n");
			Log.Info("b.Dot(c) = " + b.Dot(c) + "\r\n");
		}
	}
}
