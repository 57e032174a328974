/*
 * Exercises the real and complex matrix and vector types through xUnit facts: arithmetic
 * operators, transposes, inverses, linear solves, eigen-decompositions, shape checks and the
 * built-in self tests. Small static helpers compare doubles to six decimal places, so most checks
 * allow rounding from the numerical routines rather than demanding exact equality. Each fact
 * builds its own inputs, often from the symmetric 3×3 matrix returned by A(). Results are only
 * read, except where InvertMe and TransposeMe are checked for changing a matrix in place. The last
 * fact attaches a log4net MemoryAppender to the library's repository before running the self
 * tests, so their logged lines can be searched.
 */
using System;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class LinearAlgebraTests
    {
        /// <summary>
        /// Precision 6 makes xUnit round both values to six decimal places before comparing, so
        /// differences of about 5e-7 or less pass.
        /// </summary>
        static void Near(double expected, double actual) { Assert.Equal(expected, actual, 6); }

        /// <summary>
        /// Checks every entry against the identity pattern, 1 on the diagonal and 0 elsewhere. It
        /// loops over both NRows and NCols, so the whole of a non-square result would be checked as
        /// well.
        /// </summary>
        static void NearIdentity(Matrix m)
        {
            for (int i = 0; i < m.NRows; i++)
                for (int j = 0; j < m.NCols; j++)
                    Near(i == j ? 1 : 0, m.ValueGet(i, j));
        }

        static void NearAll(double[] expected, double[] actual)
        {
            // Length is compared first so the element loop cannot index past the end of the
            // shorter array.
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Near(expected[i], actual[i]);
        }

        /// <summary>
        /// Flattens a complex matrix into all real parts followed by all imaginary parts, so
        /// NearAll can compare complex matrices with the same real-valued tolerance.
        /// </summary>
        static double[] Parts(MatrixComplex m) { return Array.ConvertAll(m.Values, c => c.Re).Concat(Array.ConvertAll(m.Values, c => c.Im)).ToArray(); }

        /// <summary>
        /// Symmetric 3×3 matrix in row-major order. Its row sums are 3, 5 and 5, so the right-hand
        /// side (3,5,5) has the solution (1,1,1).
        /// </summary>
        static Matrix A() { return new Matrix(3, 3, new double[] { 2, 1, 0, 1, 3, 1, 0, 1, 4 }); }

        [Fact]
        public void ArithmeticTransposeAndIdentity()
        {
            // Values are row-major: rows (1,2,3) and (4,5,6). The transpose therefore reads
            // 1,4,2,5,3,6, and a·aᵀ gives 1+4+9=14, 4+10+18=32 and 16+25+36=77.
            var a = new Matrix(2, 3, new double[] { 1, 2, 3, 4, 5, 6 });
            var t = a.Transpose();
            Assert.Equal(new double[] { 1, 4, 2, 5, 3, 6 }, t.Values);
            Assert.Equal(new double[] { 14, 32, 32, 77 }, (a * t).Values);
            Assert.Equal(new double[] { 2, 4, 6, 8, 10, 12 }, (2 * a).Values);
            Assert.Equal(new double[] { 0.5, 1, 1.5, 2, 2.5, 3 }, (a / 2).Values);
            Assert.Equal(new double[] { 0, 0, 0, 0, 0, 0 }, (a - a).Values);
            Assert.Equal((2 * a).Values, (a + a).Values);
            Assert.Equal(new double[] { 14, 32 }, (a * new VectorN(new double[] { 1, 2, 3 })).Values);
            // A vector on the left multiplies as a row vector: (1,2)·a = (1+8, 2+10, 3+12) =
            // (9,12,15).
            Assert.Equal(new double[] { 9, 12, 15 }, (new VectorN(new double[] { 1, 2 }) * a).Values);
            var v = new Matrix(3, 3, new double[] { 1, 0, 0, 0, 2, 0, 0, 0, 3 }) * new Vector3(1, 1, 1);
            Assert.Equal(new Vector3(1, 2, 3), v);
            // TransposeMe changes a itself, so afterwards a holds t's values and its row count is
            // 3.
            a.TransposeMe();
            Assert.Equal(t.Values, a.Values);
            Assert.Equal(3, a.NRows);
            NearIdentity(A().Identity());
            Assert.Equal(new Vector3(1, 2, 3), new Matrix(3, 1, new double[] { 1, 2, 3 }).ToVector3());
            // Each value is printed with three decimals, right-aligned in a fixed-width field and
            // followed by a space; the row ends with a carriage return and line feed.
            Assert.Equal("   1.000    2.000 \r\n", new Matrix(1, 2, new double[] { 1, 2 }).ToString());
        }

        [Fact]
        public void InverseAndInvertMe()
        {
            var a = A();
            NearIdentity(a.Inverse() * a);
            // Randomize returns the matrix, so the call can be chained; a random 4×4 matrix is
            // invertible with probability one. The clone is taken before InvertMe so the original
            // values are still there to multiply against the in-place inverse.
            var r = new Matrix(4, 4).Randomize(-2, 2);
            var copy = r.Clone();
            r.InvertMe();
            NearIdentity(r * copy);

            // A singular matrix gets its pseudo-inverse, and its solve the least-squares answer.
            var singular = new Matrix(3, 3, new double[] { 1, 2, 3, 2, 4, 6, 1, 0, 1 });
            // The second row is twice the first, so the rank is 2. Instead of comparing with the
            // identity, x is tested with the first two Moore-Penrose conditions, A·x·A = A and
            // x·A·x = x.
            var x = singular.Inverse();
            NearAll(singular.Values, (singular * x * singular).Values);
            NearAll(x.Values, (x * singular * x).Values);
            // b = (6,12,2) is A·(1,1,1), so it lies in the column space and the least-squares
            // solution must reproduce it exactly.
            var b = new Matrix(3, 1, new double[] { 6, 12, 2 });
            NearAll(b.Values, (singular * singular.SolveLinearSystem(b)).Values);
            // Rows (1, i) and (2, 2i) make this complex matrix singular too, so the same two
            // pseudo-inverse conditions are checked on real and imaginary parts via Parts.
            var sc = new MatrixComplex(2, 2);
            sc.ValueSet(0, 0, new Complex(1, 0)); sc.ValueSet(0, 1, new Complex(0, 1));
            sc.ValueSet(1, 0, new Complex(2, 0)); sc.ValueSet(1, 1, new Complex(0, 2));
            var xc = sc.Inverse();
            NearAll(Parts(sc), Parts(sc * xc * sc));
            NearAll(Parts(xc), Parts(xc * sc * xc));
        }

        [Fact]
        public void SolveSquareAndLeastSquares()
        {
            // Rounding to nine places lets the exact comparison with (1,1,1) pass despite
            // floating-point error from the solver.
            var x = A().SolveLinearSystem(new Matrix(3, 1, new double[] { 3, 5, 5 }));
            Assert.Equal(new[] { 1.0, 1, 1 }, Array.ConvertAll(x.Values, d => Math.Round(d, 9)));
            // y = 1 + 2t through (0,1), (1,3), (2,5.2), (3,6.8): least squares gives 1.06, 1.96.
            var over = new Matrix(4, 2, new double[] { 1, 0, 1, 1, 1, 2, 1, 3 });
            // Each design row is (1, t), so the unknowns are intercept and slope. The normal
            // equations 4a+6b=16 and 6a+14b=33.8 give b=1.96 and a=1.06.
            var fit = over.SolveLinearSystem(new Matrix(4, 1, new double[] { 1, 3, 5.2, 6.8 }));
            Near(1.06, fit.Values[0]);
            Near(1.96, fit.Values[1]);
        }

        [Fact]
        public void SymmetricEigensystemGivesEigenpairs()
        {
            var a = A();
            VectorN[] vectors;
            double[] values;
            // Eigenvectors and eigenvalues come back in matching order. The loop checks A·vᵢ =
            // λᵢ·vᵢ component by component, which holds whatever the scale or sign of each vector.
            a.EigensystemSymmetric(out vectors, out values);
            for (int i = 0; i < 3; i++)
            {
                var kv = a * vectors[i];
                for (int j = 0; j < 3; j++)
                    Near(values[i] * vectors[i].Values[j], kv.Values[j]);
            }
        }

        [Fact]
        public void RealEigensystemOfARotationIsAComplexPair()
        {
            // Row-major rows (0,-1) and (1,0) rotate the plane by a quarter turn, so there are no
            // real eigenvalues; the pair is expected as +i first, then -i.
            var rotation = new Matrix(2, 2, new double[] { 0, -1, 1, 0 });
            VectorNComplex[] vectors = null;
            Complex[] values = null;
            // Both arrays start null and are passed by ref, so EigensystemReal has to supply them.
            rotation.EigensystemReal(ref vectors, ref values);
            Assert.Equal(new[] { 0.0, 1, 0, -1 }, new[] { values[0].Re, values[0].Im, values[1].Re, values[1].Im });
            // rotation * v = lambda * v
            for (int i = 0; i < 2; i++)
            {
                var v = vectors[i].Values;
                // row0 and row1 are rotation·v written out by hand: the first row yields -v[1] and
                // the second yields v[0].
                Complex row0 = new Complex(-v[1].Re, -v[1].Im), row1 = v[0];
                Complex l0 = values[i] * v[0], l1 = values[i] * v[1];
                Near(l0.Re, row0.Re); Near(l0.Im, row0.Im); Near(l1.Re, row1.Re); Near(l1.Im, row1.Im);
            }
        }

        [Fact]
        public void ShapeChecksThrow()
        {
            // Assert.Throws matches the exact exception type, so these failures must be raised as
            // the base Exception class. The vector-size mismatches must be raised as
            // ArgumentException.
            var rect = new Matrix(2, 3);
            Assert.Throws<Exception>(() => rect.Inverse());
            Assert.Throws<Exception>(() => rect.InvertMe());
            Assert.Throws<Exception>(() => rect * rect);
            Assert.Throws<Exception>(() => rect + new Matrix(3, 2));
            Assert.Throws<ArgumentException>(() => rect * new VectorN(2));
            Assert.Throws<ArgumentException>(() => new Matrix(2, 2) * new Vector3(1, 2, 3));
            VectorN[] v; double[] e;
            // The input is not symmetric (2 above the diagonal, 3 below), and EigensystemSymmetric
            // is expected to reject it with ArgumentException.
            Assert.Throws<ArgumentException>(() => new Matrix(2, 2, new double[] { 1, 2, 3, 4 }).EigensystemSymmetric(out v, out e));
            Assert.Throws<Exception>(() => new MatrixComplex(2, 3).Inverse());
            // ToVector3 fails on a 2×2 matrix, while the first fact shows it accepts a 3×1 column.
            Assert.Throws<Exception>(() => new Matrix(2, 2).ToVector3());
        }

        [Fact]
        public void ComplexMatrixArithmeticTransposeAndInverse()
        {
            // The determinant is (1+i)(3+2i) − 2(−i) = 1+7i, which is non-zero. Both Inverse and
            // InvertMe on a clone must therefore give the identity with zero imaginary parts.
            var m = new MatrixComplex(2, 2);
            m.ValueSet(0, 0, new Complex(1, 1)); m.ValueSet(0, 1, new Complex(2, 0));
            m.ValueSet(1, 0, new Complex(0, -1)); m.ValueSet(1, 1, new Complex(3, 2));
            var product = m.Inverse() * m;
            var copy = m.Clone();
            copy.InvertMe();
            var product2 = m * copy;
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                {
                    Near(i == j ? 1 : 0, product.ValueGet(i, j).Re); Near(0, product.ValueGet(i, j).Im);
                    Near(i == j ? 1 : 0, product2.ValueGet(i, j).Re); Near(0, product2.ValueGet(i, j).Im);
                }
            // Transpose moves entry (1,0) to (0,1) without conjugating it, so 0−1i stays 0−1i.
            Assert.Equal(new Complex(0, -1), m.Transpose().ValueGet(0, 1));
            Assert.Equal(new Complex(2, 2), (2 * m).ValueGet(0, 0));
            Assert.Equal(new Complex(0, 0), (m - m).ValueGet(1, 1));
            // (m+m)/4 halves each entry: (1+i)·2/4 = 0.5+0.5i.
            Assert.Equal(new Complex(0.5, 0.5), ((m + m) / 4).ValueGet(0, 0));
        }

        [Fact]
        public void VectorsDotNormalizeMeanAndConjugate()
        {
            // (3,4) has a dot product of 25 with itself and a length of 5, so normalising gives
            // (0.6,0.8). Mean averages component-wise: ((3+1)/2, (4+2)/2) = (2,3).
            var a = new VectorN(new double[] { 3, 4 });
            Assert.Equal(25, a.Dot(a));
            Assert.Equal(new[] { 0.6, 0.8 }, a.Normalize().Values);
            Assert.Equal(new double[] { 2, 3 }, VectorN.Mean(new[] { a, new VectorN(new double[] { 1, 2 }) }).Values);
            Assert.Equal(new double[] { 3, 4 }, a.ToMatrix().Values);
            Assert.Equal(new double[] { 6, 8 }, (a + a).Values);
            // Vectors of different lengths cannot be averaged; Mean throws ArgumentException.
            Assert.Throws<ArgumentException>(() => VectorN.Mean(new[] { a, new VectorN(3) }));

            var c = new VectorNComplex(2);
            c.ValueSet(0, new Complex(1, 1));
            c.ValueSet(1, new Complex(0, 2));
            // Dot conjugates one side, so c·c = |1+i|² + |2i|² = 2+4 = 6 with no imaginary part.
            Assert.Equal(new Complex(6, 0), c.Dot(c));
            // Conjugate returns a new vector; the next assertion shows c itself still holds 0+2i.
            Assert.Equal(new Complex(0, -2), c.Conjugate().ValueGet(1));
            Assert.Equal(new Complex(0, 2), c.ValueGet(1));
            Near(1, c.Normalize().Length);
            Assert.Equal(new Complex(0, 2), c.ToMatrixComplex().ValueGet(1, 0));
            // A zero complex vector has length 0, and normalising it must throw.
            Assert.Throws<Exception>(() => new VectorNComplex(2).Normalize());
        }

        [Fact]
        public void SelfTestsLogTheirResults()
        {
            // The appender goes on the log4net repository of the assembly that holds Log, which
            // captures what the self tests log through it.
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Log).Assembly), appender);
            Matrix.Test();
            MatrixComplex.Test();
            VectorN.Test();
            VectorNComplex.Test();
            // The self tests report their results as text. The checks only require that some line
            // reports a true identity check and some line reports a pass.
            string log = string.Join("\n", Array.ConvertAll(appender.GetEvents(), e => e.RenderedMessage));
            Assert.Contains("Is h identity matrix? = True", log);
            Assert.Contains("Pass? = True", log);
        }
    }
}
