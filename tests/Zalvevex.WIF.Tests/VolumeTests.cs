/*
 * Tests the 3-D volume arrays for float, Int16, Int32 and boolean voxels, plus the generic 2-D and
 * 3-D arrays. The facts cover trilinear interpolation, pinning slices with Lock and Free, Gaussian
 * smoothing, separable convolution and boolean down-averaging. A volume holds one flat array per z
 * slice, indexed as Values[k][j·NX + i]; the facts use this to place spikes and read neighbours.
 * The smoothing facts check that totals stay roughly the same and that values spread to adjacent
 * voxels. The last fact checks the shape shared by all the Gaussian kernel builders.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class VolumeTests
    {
        [Fact]
        public void InterpolatesLinearlyAtFractionalPositions()
        {
            var f = new Array3DFloat(2, 2, 2);
            var s = new Array3DInt16(2, 2, 2);
            var n = new Array3DInt32(2, 2, 2);
            for (int k = 0; k < 2; k++)
                for (int i = 0; i < 4; i++)
                {
                    // Each voxel holds 10·k + x, where x = i % 2 is the column in a 2×2 slice, so
                    // values rise by 1 along x, by 0 along y and by 10 along z. At (0.25, 0.5,
                    // 0.5) this gives 0.25 + 0 + 5 = 5.25.
                    f.Values[k][i] = s.Values[k][i] = (short)(n.Values[k][i] = 10 * k + (i % 2));
                }
            Assert.Equal(5.25, f.InterpolateLinear(0.25, 0.5, 0.5), 6);
            Assert.Equal(5.25, s.InterpolateLinear(0.25, 0.5, 0.5), 6);
            Assert.Equal(5.25, n.InterpolateLinear(0.25, 0.5, 0.5), 6);
            // Positions on x must stay below NX − 1; at exactly 1 in this 2-wide volume the lookup
            // throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => f.InterpolateLinear(1, 0, 0));
        }

        [Fact]
        public void LockPinsEverySliceUntilFree()
        {
            // Dimensions 2×1×3 give three slices of two floats. Lock returns a table holding one
            // pointer per slice, so slice 2's pointer sits at offset 2·IntPtr.Size.
            var v = new Array3DFloat(2, 1, 3);
            v.Values[2][1] = 7.5f;
            IntPtr table = v.Lock();
            // Calling Lock again returns the same table.
            Assert.Equal(table, v.Lock());
            IntPtr slice2 = Marshal.ReadIntPtr(table, 2 * IntPtr.Size);
            var back = new float[2];
            Marshal.Copy(slice2, back, 0, 2);
            Assert.Equal(7.5f, back[1]);
            v.Free();
            // After Free, the handle _hhValues is no longer allocated.
            Assert.False(v._hhValues.IsAllocated);
            var s = new Array3DInt16(1, 1, 1);
            Assert.NotEqual(IntPtr.Zero, s.Lock());
            s.Free();
            // A volume with zero slices has no table to return, so Lock gives IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, new Array3DFloat(1, 1, 0).Lock());

            // Smoothing writes into the pinned slices, so the locked table reads the smoothed values.
            var b = new Array3DFloat(8, 6, 5);
            b.Values[2][3 * 8 + 4] = 1000;
            IntPtr pins = b.Lock();
            b.SmoothGaussianMm(1, 1, 0);
            for (int k = 0; k < 5; k++)
            {
                // 48 = 8×6 floats per slice. Each pinned slice is copied out and compared with the
                // managed slice after smoothing.
                var slice = new float[48];
                Marshal.Copy(Marshal.ReadIntPtr(pins, k * IntPtr.Size), slice, 0, 48);
                Assert.Equal(b.Values[k], slice);
            }
            b.Free();
        }

        [Fact]
        public void SmoothingSpreadsACentreSpikeAndKeepsItsSum()
        {
            // The float volume has 2 mm spacing and 2 mm radii, while the integer volumes are
            // built from sizes alone and use 1 mm radii. The spike sits at (4,4,4), which is index
            // 4·9+4 = 40 of slice 4.
            var f = new Array3DFloat(new GridBox { Dims = new Vector3_I32(9, 9, 9), SpacingMm = new Vector3(2, 2, 2) });
            var s = new Array3DInt16(9, 9, 9);
            var n = new Array3DInt32(9, 9, 9);
            f.Values[4][4 * 9 + 4] = 1000;
            s.Values[4][4 * 9 + 4] = 1000;
            n.Values[4][4 * 9 + 4] = 1000;
            f.SmoothGaussianMm(2, 2, 2);
            s.SmoothGaussianMm(1, 1, 1);
            n.SmoothGaussianMm(1, 1, 1);
            // Totals must stay near the original 1000: within ±10 for float and ±20 for the
            // integer volumes.
            Assert.InRange(f.Values.Sum(z => z.Sum()), 990, 1010);
            Assert.InRange(s.Values.Sum(z => z.Sum(v => v)), 980, 1020);
            Assert.InRange(n.Values.Sum(z => z.Sum()), 980, 1020);
            // The centre must fall below the spike but keep at least 40. The spike must also
            // spread along x (index 41), z (slices 3 and 5) and y (index 31).
            foreach (var centre in new double[] { f.Values[4][40], s.Values[4][40], n.Values[4][40] })
                Assert.InRange(centre, 40, 999);
            Assert.True(f.Values[4][41] > 0 && f.Values[5][40] > 0 && f.Values[4][40] > f.Values[4][41]);
            Assert.True(s.Values[3][40] > 0 && n.Values[4][31] > 0);
        }

        [Fact]
        public void ZeroRadiusAxisIsLeftAlone()
        {
            // Every voxel, including those on the faces, must stay exactly 100. Smoothing along x
            // and y therefore does not pull edge values towards zero, and a zero z radius changes
            // nothing along z.
            var s = new Array3DInt16(3, 3, 3);
            var n = new Array3DInt32(3, 3, 3);
            foreach (var slice in s.Values) for (int i = 0; i < 9; i++) slice[i] = 100;
            foreach (var slice in n.Values) for (int i = 0; i < 9; i++) slice[i] = 100;
            s.SmoothGaussianMm(1, 1, 0);
            n.SmoothGaussianMm(1, 1, 0);
            Assert.All(s.Values.SelectMany(z => z), v => Assert.Equal(100, v));
            Assert.All(n.Values.SelectMany(z => z), v => Assert.Equal(100, v));
        }

        [Fact]
        public void ConvolvesAlongEachAxis()
        {
            // The kernel (0.25, 0.5, 0.25) sums to 1. Applied along one axis to a 400 spike, it
            // leaves 200 at the centre and 100 on each neighbour along that axis, so the total
            // stays 400. A null kernel skips its axis.
            var kernel = new[] { 0.25, 0.5, 0.25 };
            for (int axis = 0; axis < 3; axis++)
            {
                var s = new Array3DInt16(3, 3, 3);
                var n = new Array3DInt32(3, 3, 3);
                s.Values[1][4] = 400;
                n.Values[1][4] = 400;
                s.ConvolveSeparable(axis == 0 ? kernel : null, axis == 1 ? kernel : null, axis == 2 ? kernel : null);
                n.ConvolveSeparable(axis == 0 ? kernel : null, axis == 1 ? kernel : null, axis == 2 ? kernel : null);
                // The centre is slice 1, index 4, meaning x=1 and y=1. The checked neighbour is
                // x−1 (index 3) for axis 0, y−1 (index 1) for axis 1, and slice 0 for axis 2.
                int neighbourK = axis == 2 ? 0 : 1, neighbourI = axis == 0 ? 3 : axis == 1 ? 1 : 4;
                Assert.Equal(new[] { 200, 100 }, new int[] { s.Values[1][4], s.Values[neighbourK][neighbourI] });
                Assert.Equal(new[] { 200, 100 }, new[] { n.Values[1][4], n.Values[neighbourK][neighbourI] });
                Assert.Equal(400, s.Values.Sum(z => z.Sum(v => v)));
            }
        }

        [Fact]
        public void Int32VolumeKeepsValuesBeyondShortRange()
        {
            // 40000 does not fit in Int16. A constant column must come back unchanged at every
            // point, the two ends included.
            var n = new Array3DInt32(1, 1, 3);
            for (int k = 0; k < 3; k++) n.Values[k][0] = 40000;
            n.ConvolveSeparable(null, null, new[] { 0.25, 0.5, 0.25 });
            Assert.Equal(new[] { 40000, 40000, 40000 }, n.Values.Select(z => z[0]).ToArray());
        }

        [Fact]
        public void BooleanVolumeAveragesDownAndCountsBits()
        {
            // Slice 0 has its first two rows set (8 = 2 rows of 4) and slice 2 has two voxels set,
            // 10 bits in all.
            var b = new Array3DBoolean(4, 4, 3);
            for (int i = 0; i < 8; i++) b.Values[0][i] = true;
            b.Values[2][0] = b.Values[2][1] = true;
            Assert.Equal(10UL, b.CountAllBits());
            // Averaging 2×2×2 blocks turns 4×4×3 into 2×2×2. Output slice 0 is true where its
            // block holds the set first rows (4 of 8 voxels). Output slice 1 comes from input
            // slice 2 alone, since there is no slice 3, and its two set voxels make the first
            // block true.
            var down = b.AverageDown(new[] { 2, 2, 2 });
            Assert.Equal(new[] { 2, 2, 2 }, down.Dims);
            Assert.Equal(new[] { true, true, false, false }, down.Values[0]);
            Assert.Equal(new[] { true, false, false, false }, down.Values[1]);
            Assert.Equal(3UL, down.CountAllBits());

            // Array2D(3,2) is 3 wide and 2 high, with flat length 6, and takes a flat index, so
            // [5] is its last element.
            var a2 = new Array2D<int>(3, 2) { [5] = 4 };
            Assert.Equal(new[] { 6, 3, 2, 4 }, new[] { a2.Length, a2.NX, a2.NY, a2[5] });
            var a3 = new Array3D<float>(2, 3, 4);
            Assert.True(a3.IsIndexWithin(new Vector3_I32(1, 2, 3)));
            Assert.False(a3.IsIndexWithin(new Vector3_I32(2, 0, 0)));
            // ValuesGet(3) returns slice 3, which holds 2×3 = 6 elements.
            Assert.Equal(6, a3.ValuesGet(3).Length);
        }

        [Fact]
        public void GaussianKernelsAreOddAndNormalised()
        {
            // Each kernel, from the three volume types and from MathUtils with an extra argument
            // of 3, must have odd length, sum to 1 within 1e-9, be symmetric end to end and peak
            // in the middle.
            foreach (var kernel in new[] { Array3DFloat.SmoothGaussianKernel(1.5), Array3DInt16.SmoothGaussianKernel(1.5), Array3DInt32.SmoothGaussianKernel(1.5), MathUtils.CalculateGaussianBlurringKernel(1.5, 3) })
            {
                Assert.Equal(1, kernel.Length % 2);
                Assert.Equal(1, kernel.Sum(), 9);
                Assert.Equal(kernel.First(), kernel.Last(), 12);
                Assert.Equal(kernel.Max(), kernel[kernel.Length / 2]);
            }
        }
    }
}
