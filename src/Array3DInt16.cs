/*
 * Holds a 3D grid of 16-bit integers as one flat array per z slice, with x fastest, and blurs it
 * with fixed-point separable convolution. SmoothGaussianMm turns millimetre radii into voxel
 * Gaussian kernels. It then calls ConvolveSeparable, which runs one pass for each axis that has a
 * kernel, in the order X, Y, Z, and finishes each pass before starting the next. Each pass splits
 * the planes into ranges and starts one thread per range on ConvolveSeparableThreadSub, which
 * rewrites Values in place using edge-replicated padding. Lock pins the slices and a table of
 * their addresses until Free releases them.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalvevex.WIF
{
    [Serializable]
    public class Array3DInt16
    {
        /// <summary>
        /// Supplies the dimensions and the per-axis spacing; the slices are sized from it only in
        /// the constructor.
        /// </summary>
        private GridBox _grid;

        public GridBox Grid
        {
            get { return _grid; }
        }

        public int DimX
        {
            get { return _grid.DimX; }
        }

        public int DimY
        {
            get { return _grid.DimY; }
        }

        public int DimZ
        {
            get { return _grid.DimZ; }
        }


        /// <summary>
        /// One array per z slice of DimX * DimY values, with x fastest; the convolution strides
        /// depend on this layout.
        /// </summary>
        private System.Int16[][] _values;

        public System.Int16[][] Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Returns the live slice array, so changes through it change the volume.
        /// </summary>
        public System.Int16[] ValuesGet(int k)
        {
            return _values[k];
        }


        /// <summary>
        /// Allocates nz zero-filled slices of nx * ny and sets only Dims on a new GridBox.
        /// </summary>
        public Array3DInt16(int nx, int ny, int nz)
        {
            _grid = new GridBox();
            _grid.Dims = new Vector3_I32(nx, ny, nz);
            _values = new Int16[nz][];

            for (int i = 0; i < _values.Length; i++)
            {
                _values[i] = new Int16[nx * ny];
            }
        }


        /// <summary>
        /// Trilinear blend of the eight surrounding voxels, with weights that add to 1; for
        /// example, j = 4.5 splits the y weight evenly between rows 4 and 5. No bounds are checked,
        /// so the floors plus one must still index into the arrays.
        /// </summary>
        public double InterpolateLinear(double i, double j, double k)
        {
            int i1 = (int)System.Math.Floor(i);
            int j1 = (int)System.Math.Floor(j);
            int k1 = (int)System.Math.Floor(k);

            double li1 = i - i1;
            double lj1 = j - j1;
            double lk1 = k - k1;

            double val =
                _values[k1][j1 * _grid.DimX + i1] * ((1 - li1) * (1 - lj1) * (1 - lk1)) +
                _values[k1][j1 * _grid.DimX + (i1 + 1)] * ((li1) * (1 - lj1) * (1 - lk1)) +
                _values[k1][(j1 + 1) * _grid.DimX + i1] * ((1 - li1) * lj1 * (1 - lk1)) +
                _values[k1][(j1 + 1) * _grid.DimX + (i1 + 1)] * ((li1) * lj1 * (1 - lk1)) +
                _values[k1 + 1][j1 * _grid.DimX + i1] * ((1 - li1) * (1 - lj1) * lk1) +
                _values[k1 + 1][j1 * _grid.DimX + (i1 + 1)] * ((li1) * (1 - lj1) * lk1) +
                _values[k1 + 1][(j1 + 1) * _grid.DimX + i1] * ((1 - li1) * lj1 * lk1) +
                _values[k1 + 1][(j1 + 1) * _grid.DimX + (i1 + 1)] * ((li1) * lj1 * lk1);

            return val;
        }

        /// <summary>
        /// These are the pin for the slice-address table and one pin per slice, allocated by Lock
        /// and released by Free.
        /// </summary>
        public System.Runtime.InteropServices.GCHandle _hhValues;
        public System.Runtime.InteropServices.GCHandle[] _hValues;
        /// <summary>
        /// Pins each slice, then pins an array of their addresses and returns its address, a
        /// pointer to per-slice pointers for native code. While pinned, repeated calls reuse the
        /// pins. A null or empty Values gives IntPtr.Zero.
        /// </summary>
        public System.IntPtr Lock()
        {
            if (Values == null || Values.Length == 0) return IntPtr.Zero;
            if (!_hhValues.IsAllocated)
            {
                _hValues = new GCHandle[Values.Length];
                System.IntPtr[] ip = new IntPtr[Values.Length];
                for (int i = 0; i < Values.Length; i++)
                {
                    _hValues[i] = GCHandle.Alloc(Values[i], GCHandleType.Pinned);
                    ip[i] = _hValues[i].AddrOfPinnedObject();
                }
                _hhValues = GCHandle.Alloc(ip, GCHandleType.Pinned);
            }
            return _hhValues.AddrOfPinnedObject();
        }

        /// <summary>
        /// Releases the per-slice pins and then the table pin; without a prior Lock it does
        /// nothing, and afterwards Lock can pin again.
        /// </summary>
        public void Free()
        {
            if (_hhValues.IsAllocated)
            {
                for (int i = 0; i < Values.Length; i++)
                {
                    this._hValues[i].Free();
                }
                this._hhValues.Free();
            }
        }



        /// <summary>
        /// Radii are standard deviations in millimetres, converted to voxels per axis through the
        /// grid spacing. The call does nothing when all three radii are zero, and an axis whose
        /// radius is zero gets no kernel and is left as it is.
        /// </summary>
        public void SmoothGaussianMm(double radiusMmX, double radiusMmY, double radiusMmZ)
        {
            if (radiusMmX == 0 && radiusMmY == 0 && radiusMmZ == 0)
            {
                return;
            }

            // Dividing by the spacing gives the deviation in voxels; an axis whose result is
            // negative also gets a null kernel, which ConvolveSeparable skips.
            double radiusVoxX = radiusMmX / (Grid.SpacingMm.X);
            double radiusVoxY = radiusMmY / (Grid.SpacingMm.Y);
            double radiusVoxZ = radiusMmZ / (Grid.SpacingMm.Z);

            double[] kernelX = radiusVoxX > 0 ? SmoothGaussianKernel(radiusVoxX) : null;
            double[] kernelY = radiusVoxY > 0 ? SmoothGaussianKernel(radiusVoxY) : null;
            double[] kernelZ = radiusVoxZ > 0 ? SmoothGaussianKernel(radiusVoxZ) : null;

            ConvolveSeparable(kernelX, kernelY, kernelZ);
        }

        /// <summary>
        /// Gaussian kernel.
        /// </summary>
        public static double[] SmoothGaussianKernel(double stdRadius)
        {
            // 4 * ceil(stdRadius) + 1 taps, always an odd count; a stdRadius of 2 gives 9 taps,
            // and ConvolveSeparable then uses KernelR = 4.
            double[] kernel = new double[(int)(Math.Ceiling(stdRadius) * 4) + 1];

            // The centre index is 2 * ceil(stdRadius), a whole number, and the loop writes the
            // symmetric pair at distance i from it.
            double k = (kernel.Length - 1) / 2.0;
            for (int i = 0; i <= MathUtils.Round(k); i++)
            {
                double V = System.Math.Exp(-(i * i) / (2 * stdRadius * stdRadius)) / (System.Math.Sqrt(2 * System.Math.PI) * stdRadius);
                kernel[MathUtils.Round(k + i)] = V;
                kernel[MathUtils.Round(k - i)] = V;
            }

            // Normalising to a sum of 1 cancels the constant factor in V, so once the weights are
            // in Q16 they add up to about 65536.
            double sum = 0;
            for (int i = 0; i < kernel.Length; i++)
            {
                sum += kernel[i];
            }
            for (int i = 0; i < kernel.Length; i++)
            {
                kernel[i] /= sum;
            }
            return kernel;
        }


        /// <summary>
        /// This is one thread's work order: the pass direction, the line geometry as strides, the
        /// shared Q16 kernel, and the inclusive range of planes ImIS..ImIE that the thread owns.
        /// </summary>
        struct ConvolveSeparableThreadParameters
        {
            public int PixelsPerLine;
            public int KernelR;
            public int[] KernelQ16;
            public int PixelStride;
            public int LineStride;
            public int Dir;
            public int Lines;
            public int ImIS;
            public int ImIE;
        }

        /// <summary>
        /// Applies each non-null kernel along its axis in turn, joining every thread before the
        /// next axis, because each pass reads the previous pass's output. KernelR = (Length - 1) /
        /// 2 assumes an odd kernel, centred with KernelR taps on each side.
        /// </summary>
        public void ConvolveSeparable(double[] kernelX, double[] kernelY, double[] kernelZ)
        {
            for (int d = 0; d <= 2; d++)
            {
                double[] kernel = kernelX;
                if (d == 1) kernel = kernelY;
                if (d == 2) kernel = kernelZ;
                if (kernel != null)
                {
                    int KernelR = (kernel.Length - 1) / 2;
                    System.Int32[] KernelQ16 = new System.Int32[kernel.Length];
                    for (int i = 0; i < kernel.Length; i++)
                    {
                        // Weights become Q16 fixed point, so 0.25 becomes 16384; the pixel loop
                        // multiplies integers and shifts back by 16 bits.
                        double q16 = kernel[i] * (1 << 16);
                        KernelQ16[i] = MathUtils.Round(q16);
                    }

                    int PixelStride = 0;
                    int LineStride = 0, PixelsPerLine = 0, Lines = 0, Ims = 0;

                    // X pass: each z slice is an image and each y row is a line starting at line *
                    // DimX, with pixels one element apart.
                    if (d == 0)
                    {
                        PixelStride = 1;
                        LineStride = DimX;
                        PixelsPerLine = DimX;
                        Lines = DimY;
                        Ims = DimZ;
                    }
                    else if (d == 1)
                    {
                        // Y pass: each x column is a line starting at element line, with pixels
                        // DimX apart, within each z slice.
                        PixelStride = DimX;
                        LineStride = 1;
                        Lines = DimX;
                        PixelsPerLine = DimY;
                        Ims = DimZ;
                    }
                    else
                    {
                        // Z pass: each y row is an image and each x position is a line of DimZ
                        // pixels; these strides address the gathered buffer with z fastest, not
                        // the slices.
                        PixelStride = 1;
                        LineStride = DimZ;
                        PixelsPerLine = DimZ;
                        Lines = DimX;
                        Ims = DimY;
                    }

                    int threads = SysUtils.SuggestedThreadsCount;
                    ConvolveSeparableThreadParameters[] pps = new ConvolveSeparableThreadParameters[threads];
                    System.Threading.Thread[] th = new System.Threading.Thread[threads];
                    // Planes are split into equal contiguous ranges with the remainder on the last
                    // thread; for example, 10 planes on 4 threads give 0-1, 2-3, 4-5 and 6-9. With
                    // more threads than planes, ims is 0, every range but the last runs from 0 to
                    // -1 and is empty, and the last thread does all the planes.
                    int ims = Ims / threads;
                    for (int i = 0; i < threads; i++)
                    {
                        pps[i] = new ConvolveSeparableThreadParameters();
                        pps[i].PixelsPerLine = PixelsPerLine;
                        pps[i].KernelR = KernelR;
                        pps[i].KernelQ16 = KernelQ16;
                        pps[i].PixelStride = PixelStride;
                        pps[i].LineStride = LineStride;
                        pps[i].Dir = d;
                        pps[i].Lines = Lines;
                        pps[i].ImIS = i * ims;
                        pps[i].ImIE = (i + 1) * ims - 1;
                        if (i == threads - 1) pps[i].ImIE = Ims - 1;
                        // Each thread receives its own copy of the struct; only the KernelQ16
                        // array is shared between threads, and it is only read.
                        th[i] = new System.Threading.Thread(ConvolveSeparableThreadSub);
                        th[i].Start(pps[i]);
                    }
                    // The joins make sure this axis is complete before the next axis reads Values.
                    for (int i = 0; i < threads; i++)
                    {
                        th[i].Join();
                    }
                }
            }
        }

        /// <summary>
        /// Convolves every line of every plane in ImIS..ImIE; the ranges don't overlap, so threads
        /// never write the same voxel.
        /// </summary>
        public void ConvolveSeparableThreadSub(object o)
        {
            ConvolveSeparableThreadParameters p = (ConvolveSeparableThreadParameters)o;

            // This is a padded copy of one line, with KernelR slots on each side so that the tap
            // loop needs no bounds checks.
            System.Int16[] intermediateLine = new System.Int16[p.PixelsPerLine + 2 * p.KernelR];
            // Raw Q16 sums for the line, written back only once the whole line has been summed.
            System.Int32[] result = new System.Int32[p.PixelsPerLine + 1];

            for (int iim = p.ImIS; iim <= p.ImIE; iim++)
            {
                for (int line = 0; line < p.Lines; line++)
                {
                    int index = line * p.LineStride;

                    if (p.Dir == 0 || p.Dir == 1)
                    {
                        System.Int16[] img = this.Values[iim];

                        // Replicates the end pixels into the padding; for example, with KernelR 2
                        // and 5 pixels, slots 0-1 hold pixel 0 and slots 7-8 hold pixel 4, so the
                        // edges behave as if the end values continued.
                        for (int k = 1; k <= p.KernelR; k++)
                        {
                            intermediateLine[p.KernelR - k] = img[index];
                            intermediateLine[p.PixelsPerLine - 1 + p.KernelR + k] = img[index + p.PixelStride * (p.PixelsPerLine - 1)];
                        }

                        int ij = index;
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            intermediateLine[p.KernelR + k] = img[ij];
                            ij += p.PixelStride;
                        }


                        // Because the copy starts KernelR slots in, taps 0..2 * KernelR over slots
                        // k..k + 2 * KernelR are centred on pixel k.
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            int sum = 0;
                            for (int t = 0; t < p.KernelQ16.Length; t++)
                            {
                                sum += (intermediateLine[k + t] * p.KernelQ16[t]);
                            }
                            result[k] = sum;

                        }

                        ij = index;
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            // Adding 1 << 15 before shifting right by 16 rounds the Q16 sum to the
                            // nearest integer; for example, 100 * 65536 + 40000 gives 101.
                            img[ij] = (System.Int16)((result[k] + (1 << 15)) >> 16);
                            ij += p.PixelStride;
                        }
                    }
                    else
                    {
                        // Gathers the z column at x = line and y = iim into this buffer, starting
                        // at line * DimZ with z fastest.
                        System.Int16[] img = new Int16[DimZ * DimX];
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            img[index + k] = this.Values[k][line + iim * DimX];
                        }

                        // Pads the gathered column the same way, with its first and last z values.
                        for (int k = 1; k <= p.KernelR; k++)
                        {
                            intermediateLine[p.KernelR - k] = img[index];
                            intermediateLine[p.PixelsPerLine - 1 + p.KernelR + k] = img[index + p.PixelStride * (p.PixelsPerLine - 1)];
                        }

                        int ij = index;
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            intermediateLine[p.KernelR + k] = img[ij];
                            ij += p.PixelStride;
                        }

                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            int sum = 0;
                            for (int t = 0; t < p.KernelQ16.Length; t++)
                            {
                                sum += (intermediateLine[k + t] * p.KernelQ16[t]);
                            }
                            result[k] = sum;
                        }

                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            // Writes straight back into the slices: the column's originals are
                            // already in intermediateLine, and this thread alone owns the y row
                            // iim.
                            Values[k][line + iim * DimX] = (System.Int16)((result[k] + (1 << 15)) >> 16);
                        }
                    }
                }
            }
        }
    }

}
