/*
 * Holds a 3D grid of 32-bit integers as one flat array per z slice, with x fastest, and offers
 * trilinear sampling and Gaussian smoothing. SmoothGaussianMm derives a Gaussian kernel for each
 * axis from millimetre radii and hands the kernels to ConvolveSeparable. ConvolveSeparable runs
 * the passes in the order X, Y, Z, and each pass is divided by plane ranges across threads running
 * ConvolveSeparableThreadSub. The threads quantise the kernel to Q16, accumulate in 64 bits, and
 * round back into Values in place. The next pass starts only after every thread of the current one
 * has joined.
 */
using System;

namespace Zalvevex.WIF
{
    [Serializable]
    public class Array3DInt32
    {
        /// <summary>
        /// Supplies dimensions and spacing; the slice arrays take their sizes from it only at
        /// construction.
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
        /// One array per z slice, DimX * DimY long with x fastest; both the interpolation and the
        /// convolution strides index this way.
        /// </summary>
        private System.Int32[][] _values;

        public System.Int32[][] Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Returns the slice array itself rather than a copy, so writing into it alters the volume.
        /// </summary>
        public System.Int32[] ValuesGet(int k)
        {
            return _values[k];
        }


        /// <summary>
        /// Creates zero-filled slices, nz of them, each nx * ny long, on a new GridBox that has
        /// only Dims set.
        /// </summary>
        public Array3DInt32(int nx, int ny, int nz)
        {
            _grid = new GridBox();
            _grid.Dims = new Vector3_I32(nx, ny, nz);
            _values = new Int32[nz][];

            for (int k = 0; k < _values.Length; k++)
            {
                _values[k] = new Int32[nx * ny];
            }
        }

        /// <summary>
        /// Trilinear interpolation of the eight neighbouring voxels, weighted by fractional
        /// distances that sum to 1; for example, k = 3.2 gives slice 3 a weight of 0.8 and slice 4
        /// a weight of 0.2. Indices are not checked, so each floor plus one must lie inside the
        /// volume.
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
                _values[k1][j1 * DimX + i1] * ((1 - li1) * (1 - lj1) * (1 - lk1)) +
                _values[k1][j1 * DimX + (i1 + 1)] * ((li1) * (1 - lj1) * (1 - lk1)) +
                _values[k1][(j1 + 1) * DimX + i1] * ((1 - li1) * lj1 * (1 - lk1)) +
                _values[k1][(j1 + 1) * DimX + (i1 + 1)] * ((li1) * lj1 * (1 - lk1)) +
                _values[k1 + 1][j1 * DimX + i1] * ((1 - li1) * (1 - lj1) * lk1) +
                _values[k1 + 1][j1 * DimX + (i1 + 1)] * ((li1) * (1 - lj1) * lk1) +
                _values[k1 + 1][(j1 + 1) * DimX + i1] * ((1 - li1) * lj1 * lk1) +
                _values[k1 + 1][(j1 + 1) * DimX + (i1 + 1)] * ((li1) * lj1 * lk1);

            return val;
        }


        /// <summary>
        /// Radii are Gaussian standard deviations in millimetres, turned into voxels by dividing by
        /// the grid spacing. An axis whose radius is zero gets no kernel and is left as it is.
        /// </summary>
        public void SmoothGaussianMm(double radiusMmX, double radiusMmY, double radiusMmZ)
        {
            if (radiusMmX == 0 && radiusMmY == 0 && radiusMmZ == 0)
            {
                return;
            }

            // Voxel deviation equals the millimetre radius divided by the spacing; a result that
            // is not positive yields a null kernel, which skips that axis.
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
            // An odd number of taps, 4 * ceil(stdRadius) + 1, so there is a single centre tap; for
            // example, a stdRadius of 0.8 rounds up to 1 and gives 5 taps.
            double[] kernel = new double[(int)(Math.Ceiling(stdRadius) * 4) + 1];

            // The centre index, 2 * ceil(stdRadius), is whole, and each loop step fills the taps
            // at distance i on both sides of it.
            double k = (kernel.Length - 1) / 2.0;
            for (int i = 0; i <= MathUtils.Round(k); i++)
            {
                double V = System.Math.Exp(-(i * i) / (2 * stdRadius * stdRadius)) / (System.Math.Sqrt(2 * System.Math.PI) * stdRadius);
                kernel[MathUtils.Round(k + i)] = V;
                kernel[MathUtils.Round(k - i)] = V;
            }

            // After division the weights total 1, which removes the constant factor in V and
            // leaves a uniform input unchanged.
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
        /// Parameters for one worker: direction, line count and length, strides, kernel radius, the
        /// shared Q16 weights, and the inclusive range of planes.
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
        /// Runs one pass for each non-null kernel in the order X, Y, Z, each pass fully joined
        /// before the next, because it reads the previous pass's output. Kernels are assumed to
        /// have odd length, with KernelR = (Length - 1) / 2 taps on each side.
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
                        // Quantises each weight to Q16; for example, 0.5 becomes 32768, so the
                        // pixel loop works in integers and shifts back by 16.
                        double q16 = kernel[i] * (1 << 16);
                        KernelQ16[i] = MathUtils.Round(q16);
                    }

                    int PixelStride = 0;
                    int LineStride = 0, PixelsPerLine = 0, Lines = 0, Ims = 0;

                    // X pass: within each z slice, each y row is a line starting at line * DimX,
                    // with unit pixel stride.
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
                        // Y pass: within each z slice, each x column is a line starting at element
                        // line, with pixels DimX apart.
                        PixelStride = DimX;
                        LineStride = 1;
                        Lines = DimX;
                        PixelsPerLine = DimY;
                        Ims = DimZ;
                    }
                    else
                    {
                        // Z pass: each y row is an image and each x position is a line of DimZ
                        // pixels; the strides apply to a gathered buffer with z fastest.
                        PixelStride = 1;
                        LineStride = DimZ;
                        PixelsPerLine = DimZ;
                        Lines = DimX;
                        Ims = DimY;
                    }

                    int threads = SysUtils.SuggestedThreadsCount;
                    ConvolveSeparableThreadParameters[] pps = new ConvolveSeparableThreadParameters[threads];
                    System.Threading.Thread[] th = new System.Threading.Thread[threads];
                    // Equal contiguous ranges of planes, with the last thread also taking the
                    // remainder; 7 planes on 3 threads give 0-1, 2-3 and 4-6. When there are more
                    // threads than planes, ims is 0 and only the last thread has a non-empty
                    // range.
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
                        // Every thread gets its own copy of the struct; KernelQ16 is the one
                        // shared array, and it is only read.
                        th[i] = new System.Threading.Thread(ConvolveSeparableThreadSub);
                        th[i].Start(pps[i]);
                    }
                    // Joining here keeps the next axis from reading voxels that this pass has not
                    // finished writing.
                    for (int i = 0; i < threads; i++)
                    {
                        th[i].Join();
                    }
                }
            }
        }

        /// <summary>
        /// Processes every line of the planes ImIS..ImIE; the thread ranges don't overlap, so no
        /// voxel is written by two threads.
        /// </summary>
        public void ConvolveSeparableThreadSub(object o)
        {
            ConvolveSeparableThreadParameters p = (ConvolveSeparableThreadParameters)o;

            // The line is padded by KernelR on each side so that the kernel loop needs no bounds
            // checks.
            // Sums are kept in 64 bits, since a voxel above 32767 times a Q16 weight overflows an int.
            System.Int64[] intermediateLine = new System.Int64[p.PixelsPerLine + 2 * p.KernelR];
            System.Int64[] result = new System.Int64[p.PixelsPerLine + 1];

            for (int iim = p.ImIS; iim <= p.ImIE; iim++)
            {
                for (int line = 0; line < p.Lines; line++)
                {
                    int index = line * p.LineStride;

                    if (p.Dir == 0 || p.Dir == 1)
                    {
                        System.Int32[] img = this.Values[iim];

                        // Copies the first pixel into the KernelR slots before the line and the
                        // last pixel into the KernelR slots after it, so each edge behaves as if
                        // its value continued.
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


                        // With the line offset by KernelR, taps 0..2 * KernelR cover slots k..k +
                        // 2 * KernelR and are centred on pixel k.
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            long sum = 0;
                            for (int t = 0; t < p.KernelQ16.Length; t++)
                            {
                                sum += (intermediateLine[k + t] * p.KernelQ16[t]);
                            }
                            result[k] = sum;
                        }

                        ij = index;
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            // Adding 1 << 15 and shifting right by 16 rounds the Q16 sum to the
                            // nearest integer; for example, 7 * 65536 + 33000 gives 8.
                            img[ij] = (System.Int32)((result[k] + (1 << 15)) >> 16);
                            ij += p.PixelStride;
                        }
                    }
                    else
                    {
                        // Buffer for the z column at x = line and y = iim, placed at line * DimZ
                        // with z fastest.
                        System.Int32[] img = new Int32[DimZ * DimX];
                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {
                            img[index + k] = this.Values[k][line + iim * DimX];
                        }

                        // Pads the gathered column with its first and last z values, as in the
                        // in-slice passes.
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
                            long sum = 0;
                            for (int t = 0; t < p.KernelQ16.Length; t++)
                            {
                                sum += (intermediateLine[k + t] * p.KernelQ16[t]);
                            }
                            result[k] = sum;
                        }

                        for (int k = 0; k < p.PixelsPerLine; k++)
                        {

                            // The result goes straight back into the slices, because
                            // intermediateLine already holds the originals and this thread alone
                            // owns y row iim.
                            Values[k][line + iim * DimX] = (System.Int32)((result[k] + (1 << 15)) >> 16);
                        }
                    }
                }
            }

        }
    }
}
