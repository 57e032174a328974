/*
 * Dense grid containers that keep their cells in flat arrays. Array2D holds nx*ny values in one
 * array, while Array3D and Array3DBoolean hold one nx*ny array per z slice, so slice k is
 * Values[k]. Array3DBoolean can also build a downsampled copy by majority vote over blocks of
 * cells. It splits the output slices among threads; each thread reads this volume and writes only
 * its own slices of the result. It can also count the set cells across all slices. Within a slice,
 * the boolean code addresses cell (x, y) as y * nx + x.
 */
using System;

namespace Zalvevex.WIF
{
    /// <summary>
    /// A 2D array stored as a single flat array of values
    /// </summary>
    [Serializable]
    public class Array2D<T>
    {
        //Hide some internal data
        private int[] _dims = new int[2];
        /// <summary>
        /// Returns the backing array itself, so NX, NY and Length read whatever is stored in it.
        /// </summary>
        public int[] Dims { get { return _dims; } }
        private T[] _values;
        public T[] Values { get { return _values; } }

        public int NX { get { return _dims[0]; } }
        public int NY { get { return _dims[1]; } }
        /// <summary>
        /// Flat index straight into Values; an index outside 0..Length-1 fails with the array's own
        /// IndexOutOfRangeException.
        /// </summary>
        public T this[int i] { get { return _values[i]; } set { _values[i] = value; } }

        /// <summary>
        /// Product of the two dimensions, e.g. 3 x 4 gives 12, the same as Values.Length after
        /// construction.
        /// </summary>
        public int Length { get { return _dims[0] * _dims[1]; } }

        public Array2D(int nx, int ny)
        {
            _dims[0] = nx;
            _dims[1] = ny;
            _values = new T[nx * ny];
        }
    }

    [Serializable]
    public class Array3D<T>
    {
        //Hide some internal data
        private Vector3_I32 _dims = new Vector3_I32();
        public Vector3_I32 Dims { get { return _dims; } }
        private T[][] _values;
        public T[][] Values { get { return _values; } }
        /// <summary>
        /// Returns the nx*ny array of slice k, not a copy.
        /// </summary>
        public T[] ValuesGet(int k) { return _values[k]; }

        public Array3D(int nx, int ny, int nz)
        {
            _dims.X = nx;
            _dims.Y = ny;
            _dims.Z = nz;
            // One array per z slice rather than one nx*ny*nz array, so each slice needs only nx*ny
            // elements.
            _values = new T[nz][];
            for (int i = 0; i < _values.Length; i++)
                _values[i] = new T[nx * ny];
        }

        /// <summary>
        /// Half-open bounds test on all three axes: each coordinate must be at least 0 and below
        /// its dimension.
        /// </summary>
        public bool IsIndexWithin(Vector3_I32 posSi)
        {
            return 0 <= posSi.X && posSi.X < _dims.X && 0 <= posSi.Y && posSi.Y < _dims.Y && 0 <= posSi.Z && posSi.Z < _dims.Z;
        }
    }

    [Serializable]
    public class Array3DBoolean
    {
        //Hide some internal data
        private int[] _dims = new int[3];
        public int[] Dims { get { return _dims; } }
        private bool[][] _values;
        public bool[][] Values { get { return _values; } }
        public bool[] ValuesGet(int k) { return _values[k]; }

        public Array3DBoolean(int nx, int ny, int nz)
        {
            _dims[0] = nx;
            _dims[1] = ny;
            _dims[2] = nz;
            _values = new bool[nz][];
            for (int i = 0; i < _values.Length; i++)
                _values[i] = new bool[nx * ny];
        }


        /// <summary>
        /// Work item for one AverageDown thread: the shared output volume, the inclusive range of
        /// output slices this thread owns, and the block size per axis.
        /// </summary>
        class AverageDownThreadParams
        {
            public Array3DBoolean _volT;
            public int[] _kRange = new int[2];
            public int[] _pixelSizeFactor = new int[3];
        }

        /// <summary>
        /// Create a new volume where the new pixels are an average of a block of pixels from this volume
        /// </summary>
        /// <param name="pixelSizeFactor">Downsample amount (amount to average); if 1 then no averaging or downsampling are done</param>
        /// <returns>A new volume; it will be the same size if pixelSizeFactor is 1</returns>
        public Array3DBoolean AverageDown(int[] pixelSizeFactor)
        {
            // Output size rounds up, so a partial block at the far edge still yields a cell; e.g.
            // 10 x 10 x 5 with factor 3 gives 4 x 4 x 2.
            int[] dims = new int[3];
            for (int d = 0; d <= 2; d++)
                dims[d] = (int)Math.Ceiling((double)_dims[d] / pixelSizeFactor[d]);

            Array3DBoolean volT = new Array3DBoolean(dims[0], dims[1], dims[2]);
            int threadsCount = SysUtils.SuggestedThreadsCount;
            // Output slices per thread, at least 1. With 4 threads and 2 output slices, kSize is
            // 1: threads 0 and 1 get slices 0 and 1, and threads 2 and 3 get start > end, so their
            // loops do nothing.
            int kSize = Math.Max((int)Math.Ceiling((double)volT.Dims[2] / threadsCount), 1);
            var threads = new System.Threading.Thread[threadsCount];
            var threadParams = new AverageDownThreadParams[threadsCount];
            for (int i = 0; i < threads.Length; i++)
            {
                var ts = new System.Threading.ParameterizedThreadStart(AverageDownThreadSub);
                threads[i] = new System.Threading.Thread(ts);
                threadParams[i] = new AverageDownThreadParams { _volT = volT };
                threadParams[i]._kRange[0] = (i) * kSize;
                // The last owned slice is clamped to the final output slice, so no thread writes
                // past the result.
                threadParams[i]._kRange[1] = Math.Min((i + 1) * kSize - 1, volT.Dims[2] - 1);
                // Every thread shares the caller's factor array and only reads it.
                threadParams[i]._pixelSizeFactor = pixelSizeFactor;
                threads[i].Start(threadParams[i]);
            }
            // Joining all threads before returning guarantees every output slice has been written.
            for (int i = 0; i < threads.Length; i++)
                threads[i].Join();

            return volT;
        }

        /// <summary>
        /// Runs on the source volume (this), reading its _values and writing only slices k of
        /// p._volT in the thread's range, so the threads never write the same cell.
        /// </summary>
        private void AverageDownThreadSub(object obj)
        {
            AverageDownThreadParams p = (AverageDownThreadParams)obj;
            for (int k = p._kRange[0]; k <= p._kRange[1]; k++)
            {
                int[,] range = new int[3, 2];
                range[2, 0] = k * p._pixelSizeFactor[2];
                // The source block for output slice k spans k*f to (k+1)*f-1, clamped to the last
                // source slice; e.g. with 10 cells and f = 3, output index 3 covers only source
                // index 9.
                range[2, 1] = Math.Min(_dims[2] - 1, (k + 1) * p._pixelSizeFactor[2] - 1);
                for (int j = 0; j < p._volT._dims[1]; j++)
                {
                    range[1, 0] = j * p._pixelSizeFactor[1];
                    range[1, 1] = Math.Min(_dims[1] - 1, (j + 1) * p._pixelSizeFactor[1] - 1);
                    for (int i = 0; i < p._volT._dims[0]; i++)
                    {
                        range[0, 0] = i * p._pixelSizeFactor[0];
                        range[0, 1] = Math.Min(_dims[0] - 1, (i + 1) * p._pixelSizeFactor[0] - 1);

                        float count = 0;
                        int countNumPixels = 0;
                        for (int kk = range[2, 0]; kk <= range[2, 1]; kk++)
                            for (int jj = range[1, 0]; jj <= range[1, 1]; jj++)
                                for (int ii = range[0, 0]; ii <= range[0, 1]; ii++)
                                {
                                    if (_values[kk][jj * _dims[0] + ii])
                                        count++;
                                    countNumPixels++;
                                }
                        // Majority vote with ties counted as set: a 2 x 2 x 1 block with 2 true
                        // cells gives 4 >= 4, so true. The block always has at least one cell,
                        // because the rounded-up output size keeps each start inside the source.
                        if (count * 2 >= countNumPixels)
                            p._volT._values[k][j * p._volT._dims[0] + i] = true;
                        else
                            p._volT._values[k][j * p._volT._dims[0] + i] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Counts true cells over every slice; a 64-bit unsigned counter holds totals beyond the
        /// int range of large volumes.
        /// </summary>
        public UInt64 CountAllBits()
        {
            UInt64 count = 0;
            for (int k = 0; k < _dims[2]; k++)
                for (int i = 0; i < _values[k].Length; i++)
                    if (_values[k][i])
                        count++;
            return count;
        }
    }
}
