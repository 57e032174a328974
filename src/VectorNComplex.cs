using System;

namespace Zalvevex.WIF
{
	/// <summary>
	/// A vector of Complex numbers
	/// </summary>
	public class VectorNComplex 
	{
		/// <summary>
		/// Values
		/// </summary>
		public Complex[] Values
		{
			// Returns the backing array itself, so writes through it change this vector.
			get { return _vals; }
		}
		/// <summary>Returns the vector value</summary>
		/// <param name="i">Vector element index</param>
		/// <returns>The value of the vector element</returns>
		public Complex ValueGet(int i)
		{
			return _vals[i];
		}
		/// <summary>Sets the vector value</summary>
		/// <param name="i">Vector element index</param>
		/// <param name="NewValue">The value of the vector element</param>
		public void ValueSet(int i, Complex NewValue)
		{			
			_vals[i] = NewValue;
		}
		/// <summary>Find the vector's length</summary>
		public double Length { 
			get {
				double l = 0;
				for (int i = 0; i < _vals.Length; ++i)
				{
					// Sums the squared magnitudes of each complex element, for example (3+4i)
					// gives length 5.
					l += _vals[i].Re*_vals[i].Re + _vals[i].Im*_vals[i].Im;
				}
				return Math.Sqrt(l);
			}
		}
		/// <summary>Returns the number of elements in this vector</summary>
		public int NElements
		{
			get { return _vals.Length; }
		}
		/// <summary>Vector values</summary>
		private Complex[] _vals = new Complex[0];
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nElements">The number of elements in this vector</param>
		public VectorNComplex(int nElements)
		{
			_vals = new Complex[nElements];
		}
		/// <summary>
		/// Private, so only Clone wraps an existing array without copying.
		/// </summary>
		private VectorNComplex(Complex[] vals)
		{
			_vals = vals;
		}
		/// <summary>
		/// Clone the vector
		/// </summary>
		/// <returns>A copy of the vector</returns>
		public VectorNComplex Clone()
		{
			// Copies the array; Complex elements are copied here because ConjugateMe updates them
			// in place through the array.
			return new VectorNComplex(((Complex[])_vals.Clone()));
		}
		/// <summary>
		/// Conjugate the vector
		/// </summary>
		public void ConjugateMe() 
		{
			for (int i = 0; i < _vals.Length; ++i)
			{
				// Changes the element in the array in place, so the sign flip stays in this
				// vector.
				_vals[i].Im *= -1;
			}
		}

		/// <summary>
		/// Conjugate the vector
		/// </summary>
		public VectorNComplex Conjugate() 
		{
			// Conjugates a copy, so this vector stays unchanged.
			VectorNComplex vec = Clone();
			vec.ConjugateMe();
			return vec;
		}

		/// <summary>
		/// Normalize the vector
		/// </summary>
		public void NormalizeMe() 
		{
			double dLength = Length;
			// Only an exact zero length is rejected.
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
		public VectorNComplex Normalize() 
		{
			double dLength = Length;
			if (dLength == 0.0)
			{
				throw new Exception("Zero vector cannot be normalized.");
			}
			VectorNComplex NewVector = new VectorNComplex(this.NElements);
			for (int i = 0; i < _vals.Length; ++i)
			{
				NewVector._vals[i] = _vals[i] / dLength;
			}
			return NewVector;
		}
		/// <summary>
		/// Converts this vector into a matrix where the elements are on the first column as though it's a matrix with N rows and 1 column
		/// </summary>
		/// <returns>[N X 1] Matrix</returns>
		public MatrixComplex ToMatrixComplex() 
		{
			MatrixComplex m = new MatrixComplex(NElements, 1);
			Complex[] m_vals = m.Values;
			for (int i = 0; i < _vals.Length; ++i)
			{
				m_vals[i] = _vals[i];
			}
			return m;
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
			System.Random r = new Random();
			for (int i = 0; i < _vals.Length; ++i)
			{
				// Real and imaginary parts are drawn on their own, each in [min, max).
				_vals[i] = new Complex(min + (max - min) * r.NextDouble(), min + (max - min) * r.NextDouble());
			}			
		}
		/// <summary>
		/// Randomize this vector
		/// </summary>
		public VectorNComplex Randomize()
		{
			return Randomize(-1, 1);
		}
		/// <summary>
		/// Randomize this vector
		/// </summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		public VectorNComplex Randomize(double min, double max)
		{
			System.Random r = new Random();
			VectorNComplex NewVector = new VectorNComplex(this.NElements);
			for (int i = 0; i < _vals.Length; ++i)
			{
				NewVector._vals[i] = new Complex(min + (max - min) * r.NextDouble(), min + (max - min) * r.NextDouble());
			}			
			return NewVector;
		}

		/// <summary>
		/// ToString override
		/// </summary>
		/// <returns>The vector's string representation</returns>
		public override string ToString()
		{
			//if there are no elements, just return an empty string
			String v = "";
			// An empty vector gives an empty string with no line break.
			if (_vals.Length == 0)
			{
				return v;
			}
			//Create a string representation of this vector's values
			for (int i=0; i <= _vals.Length-1-1; i++) 
			{
				v = v + string.Format("{0}, ", _vals[i].ToString());
			}
			v = v + string.Format("{0}", _vals[_vals.Length-1].ToString());
			// Unlike VectorN, the text ends with a line break.
			v = v + "\r\n";
			return v;			
		}

		/// <summary>Addition operator</summary>
		/// <param name="vec1">The first vector</param>
		/// <param name="vec2">The second vector</param>
		/// <returns>The sum of the two vectors</returns>
		public static VectorNComplex operator+(VectorNComplex vec1, VectorNComplex vec2)
		{
			if (vec1.NElements != vec2.NElements)
			{
				throw new System.Exception("Vectors must have same number of elements.");
			}
			VectorNComplex v = new VectorNComplex(vec1.NElements);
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
		public static VectorNComplex operator-(VectorNComplex vec1, VectorNComplex vec2)
		{
			if (vec1.NElements != vec2.NElements)
			{
				throw new System.Exception("Vectors must have same number of elements.");
			}
			VectorNComplex v = new VectorNComplex(vec1.NElements);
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
		public static VectorNComplex operator*(double f, VectorNComplex vec)
		{
			VectorNComplex v = new VectorNComplex(vec.NElements);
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
		public static VectorNComplex operator/(VectorNComplex vec, double f)
		{
			VectorNComplex v = new VectorNComplex(vec.NElements);
			for (int i = 0; i < vec._vals.Length; ++i)
			{
				v._vals[i] = vec._vals[i] / f;
			}
			return v;
		}

		/// <summary>
		/// Returns the dot product of two vectors
		/// </summary>
		/// <param name="vec">vector</param>
		/// <returns>dot product</returns>
		public Complex Dot(VectorNComplex vec)
		{
			// Compares the two lengths; two empty vectors give zero.
			if (_vals.Length - 1 != vec._vals.Length - 1)
			{
				throw new System.Exception("Vectors are not of the same size.");
			}

			Complex d = new Complex();
			for (int i = 0; i < _vals.Length; ++i)	
			{
				// Multiplies each element by the conjugate of the other vector's element, so
				// c.Dot(c) has a zero imaginary part and equals Length squared. For example
				// (1+i)·conj(1+i) gives 2 + 0i.
				d.Re += _vals[i].Re * vec._vals[i].Re + _vals[i].Im*vec._vals[i].Im;
				d.Im += _vals[i].Im * vec._vals[i].Re  - _vals[i].Re*vec._vals[i].Im;
			}
			return d;
		}
		/// <summary>
		/// Test this vector
		/// </summary>
		public static void Test()
		{
			VectorNComplex v = new VectorNComplex(10);
			Log.Info("Vector a:\r\n" + v.ToString() + "\r\n");

			v.RandomizeMe(-10,3);
			Log.Info("a.Randomize(): \r\n" + v.ToString() + "\r\n");

			v.NormalizeMe();
			Log.Info("a.Normalize(): \r\n" + v.ToString() + "\r\n");
			
			Log.Info("a.Length() = " + v.Length + "\r\n");
			VectorNComplex b = new VectorNComplex(3);
			b.ValueSet(0, new Complex(0,2));
			b.ValueSet(1, new Complex(2,-1));
			b.ValueSet(2, new Complex(-8,2));

			VectorNComplex c = new VectorNComplex(3);
			c.ValueSet(0, new Complex(-2,0));
			c.ValueSet(1, new Complex(1,1));
			c.ValueSet(2, new Complex(2.54,1.1));
			Log.Info("Vector b:\r\n" + b.ToString() + "\r\n");
			Log.Info("Vector c:\r\n" + c.ToString() + "\r\n");
			Log.Info("b.Dot(c) = " + b.Dot(c).ToString() + "\r\n");
			VectorNComplex d = c.Clone();
			d.ConjugateMe();
			Log.Info("Vector d = c*\r\n" + d.ToString() + "\r\n");
			Log.Info("c.Dot(c) = " + c.Dot(c).ToString() + "\r\n");
		}
	}
}
