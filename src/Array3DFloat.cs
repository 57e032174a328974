/*
 * Holds a 3D grid of floats as one flat array per z slice, with x varying fastest inside a slice,
 * so voxel (i, j, k) sits at Values[k][i + j * DimX]. The GridBox supplies the dimensions and
 * spacing, and the slices are sized from it when the object is constructed. InterpolateLinear
 * samples between voxels. Lock pins the slices for native code until Free releases them.
 * SmoothGaussianMm blurs the data in place one axis at a time, X, then Y, then Z, each pass
 * reading the output of the one before.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalvevex.WIF
{
    [Serializable]
    public class Array3DFloat
    {
        /// <summary>
        /// Supplies DimX, DimY, DimZ and the spacing used by smoothing; the slice arrays are sized
        /// from its dimensions only at construction.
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
        /// One array per z slice, each DimX * DimY long with x fastest; every index expression in
        /// this class assumes this layout.
        /// </summary>
        private float[][] _values;

        public float[][] Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Hands out the slice array itself, so writes through it change the volume.
        /// </summary>
        public float[] ValuesGet(int k)
        {
            return _values[k];
        }


        /// <summary>
        /// Sets only Dims on a new GridBox and allocates nz zero-filled slices of nx * ny floats.
        /// </summary>
        public Array3DFloat(int nx, int ny, int nz)
        {
            _grid = new GridBox();
            _grid.Dims = new Vector3_I32(nx, ny, nz);
            _values = new float[nz][];

            for (int k = 0; k < _values.Length; k++)
            {
                _values[k] = new float[nx * ny];
            }
        }

        /// <summary>
        /// Keeps grid.Copy() rather than the passed object and sizes the zero-filled slices from
        /// the copy's dimensions.
        /// </summary>
        public Array3DFloat(GridBox grid)
        {
            _grid = grid.Copy();
            _values = new float[grid.DimZ][];

            for (int k = 0; k < _values.Length; k++)
            {
                _values[k] = new float[_grid.DimY * _grid.DimX];
            }
        }


        /// <summary>
        /// Trilinear interpolation: each of the eight voxels around (i, j, k) is weighted by the
        /// product of its per-axis weights, and the eight weights add up to 1. For i = 2.25, i1 = 2
        /// and li1 = 0.25, so the i1 corners get 0.75 of the x weight and the i1 + 1 corners get
        /// 0.25. No bounds are checked, so every corner index i1 + 1, j1 + 1 and k1 + 1 must exist
        /// in the arrays.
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
                _values[k1][j1 * _grid.DimX + i1] * ((1d - li1) * (1d - lj1) * (1d - lk1)) +
                _values[k1][j1 * _grid.DimX + (i1 + 1)] * ((li1) * (1d - lj1) * (1d - lk1)) +
                _values[k1][(j1 + 1) * _grid.DimX + i1] * ((1d - li1) * lj1 * (1d - lk1)) +
                _values[k1][(j1 + 1) * _grid.DimX + (i1 + 1)] * ((li1) * lj1 * (1d - lk1)) +
                _values[k1 + 1][j1 * _grid.DimX + i1] * ((1d - li1) * (1d - lj1) * lk1) +
                _values[k1 + 1][j1 * _grid.DimX + (i1 + 1)] * ((li1) * (1d - lj1) * lk1) +
                _values[k1 + 1][(j1 + 1) * _grid.DimX + i1] * ((1d - li1) * lj1 * lk1) +
                _values[k1 + 1][(j1 + 1) * _grid.DimX + (i1 + 1)] * ((li1) * lj1 * lk1);

            return val;
        }

        /// <summary>
        /// _hValues holds one pin per slice and _hhValues pins the table of slice addresses; Lock
        /// allocates them and Free releases them.
        /// </summary>
        public System.Runtime.InteropServices.GCHandle _hhValues;
        public System.Runtime.InteropServices.GCHandle[] _hValues;
        /// <summary>
        /// Pins every slice, then pins an IntPtr array holding their addresses and returns that
        /// array's address, so native code gets a pointer to per-slice float pointers. While the
        /// pins are held, a repeat call returns the same address without pinning again. A null or
        /// empty Values gives IntPtr.Zero.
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
        /// Does nothing if nothing is pinned; after it, IsAllocated is false again, so a later Lock
        /// pins afresh.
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
        /// Gaussian smoothing with std in mm.
        /// </summary>
        public void SmoothGaussianMm(double radiusMmX, double radiusMmY, double radiusMmZ)
        {
            // A negative radius also leaves its axis alone, because each pass below runs only for
            // a radius above zero.
            if (radiusMmX == 0 && radiusMmY == 0 && radiusMmZ == 0)
            {
                return;
            }

            int nz = this.DimZ;
            int ny = this.DimY;
            int nx = this.DimX;

            if (radiusMmX > 0)
            {
                // Converts millimetres to voxels through the X spacing; for example, 3 mm at 1.5
                // mm spacing gives 2 voxels.
                double radiusBlurX = radiusMmX / Grid.SpacingMm.X;
                double[] blurringKernelX =
                    MathUtils.CalculateGaussianBlurringKernel(radiusBlurX, 3);
                int kernelLength2 = blurringKernelX.Length / 2;
                // An X pass touches one slice at a time, so each z slice is a separate parallel
                // task.
                System.Threading.Tasks.Parallel.For(0, nz, k =>
                {
                    // The blurred values go to a separate buffer so that neighbours still being
                    // read keep their unblurred values.
                    float[] blur = new float[nx * ny];

                    for (int j = 0; j < ny; j++)
                    {
                        for (int i = 0; i < nx; i++)
                        {
                            double normalization = 0;
                            double sum = 0;
                            int ijk = i + j * nx;
                            // Taps outside the row are skipped and the sum is divided by the
                            // weight of the taps actually used, so edge voxels average over fewer
                            // neighbours instead of against zeros; at i = 0, only the centre and
                            // right-hand taps count.
                            for (int ib = i - kernelLength2; ib <= i + kernelLength2; ib++)
                            {
                                if (0 <= ib && ib < nx)
                                {
                                    normalization += blurringKernelX[ib - i + kernelLength2];
                                    sum += Values[k][ijk + ib - i] * blurringKernelX[ib - i + kernelLength2];
                                }
                            }
                            // The normalization is zero only when the in-range taps carry no
                            // weight; the voxel is then set to 0.
                            if (normalization > 0)
                            {
                                blur[ijk] = (float)(sum / normalization);
                            }
                            else
                            {
                                blur[ijk] = 0;
                            }
                        }
                    }
                    // The copy back happens after the whole slice is done, so the following Y pass
                    // sees X-blurred data.
                    Array.Copy(blur, Values[k], blur.Length);
                });
            }

            if (radiusMmY > 0)
            {
                double radiusBlurY = radiusMmY / Grid.SpacingMm.Y;
                double[] blurringKernelY =
                    MathUtils.CalculateGaussianBlurringKernel(radiusBlurY, 3);
                int kernelLength2 = blurringKernelY.Length / 2;
                System.Threading.Tasks.Parallel.For(0, nz, k =>
                {
                    float[] blur = new float[nx * ny];

                    for (int i = 0; i < nx; i++)
                    {
                        for (int j = 0; j < ny; j++)
                        {
                            double normalization = 0;
                            double sum = 0;
                            int ijk = i + j * nx;
                            // This is the same scheme along y: each step of jb moves nx elements
                            // within the slice.
                            for (int jb = j - kernelLength2; jb <= j + kernelLength2; jb++)
                            {
                                if (0 <= jb && jb < ny)
                                {
                                    normalization += blurringKernelY[jb - j + kernelLength2];
                                    sum += Values[k][ijk + nx * (jb - j)] * blurringKernelY[jb - j + kernelLength2];
                                }
                            }
                            if (normalization > 0)
                            {
                                blur[ijk] = (float)(sum / normalization);
                            }
                            else
                            {
                                blur[ijk] = 0;
                            }
                        }
                    }
                    Array.Copy(blur, Values[k], blur.Length);
                });
            }
            if (radiusMmZ > 0)
            {
                double radiusBlurZ = radiusMmZ / Grid.SpacingMm.Z;
                double[] blurringKernelZ =
                    MathUtils.CalculateGaussianBlurringKernel(radiusBlurZ, 3);
                int kernelLength2 = blurringKernelZ.Length / 2;
                // Z lines cross all slices, so the work is split by y row instead; each task owns
                // the elements i + j * nx for its own j, and no two tasks write the same voxel.
                System.Threading.Tasks.Parallel.For(0, ny, j =>
                {
                    // This buffer holds one x-z plane with z fastest, at index k + i * nz.
                    float[] blur = new float[nz * nx];

                    for (int i = 0; i < nx; i++)
                    {
                        for (int k = 0; k < nz; k++)
                        {
                            double normalization = 0;
                            double sum = 0;
                            int ijk = i + j * nx;
                            for (int kb = k - kernelLength2; kb <= k + kernelLength2; kb++)
                            {
                                if (0 <= kb && kb < nz)
                                {
                                    normalization += blurringKernelZ[kb - k + kernelLength2];
                                    sum += Values[kb][ijk] * blurringKernelZ[kb - k + kernelLength2];
                                }
                            }
                            if (normalization > 0)
                            {
                                blur[k + i * nz] = (float)(sum / normalization);
                            }
                            else
                            {
                                blur[k + i * nz] = 0;
                            }
                        }
                    }
                    // The plane is scattered back into the slices only after all of its z lines
                    // are computed, since every line reads unblurred neighbours from Values.
                    for (int k = 0; k < nz; k++)
                    {
                        for (int i = 0; i < nx; i++)
                        {
                            Values[k][i + j * nx] = blur[k + i * nz];
                        }
                    }
                });
            }

        }

        /// <summary>
        /// Gaussian kernel.
        /// </summary>
        public static double[] SmoothGaussianKernel(double stdRadius)
        {
            // The length is 4 * ceil(stdRadius) + 1, which is always odd, so there is one centre
            // tap; a stdRadius of 1.5 gives 9 taps reaching 4 voxels each side.
            double[] kernel = new double[(int)(Math.Ceiling(stdRadius) * 4) + 1];

            // The centre index 2 * ceil(stdRadius) is a whole number, and each loop step sets the
            // pair of taps at distance i from it.
            double k = (kernel.Length - 1) / 2.0;
            for (int i = 0; i <= MathUtils.Round(k); i++)
            {
                double V = System.Math.Exp(-(i * i) / (2 * stdRadius * stdRadius)) / (System.Math.Sqrt(2 * System.Math.PI) * stdRadius);
                kernel[MathUtils.Round(k + i)] = V;
                kernel[MathUtils.Round(k - i)] = V;
            }

            // Dividing by the sum makes the weights add to 1, so the constant factor in V cancels
            // and a constant input stays the same constant.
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
    }

}
