using System;

namespace Zalvevex.WIF
{
    /// <summary>
    /// The geometry of a voxel grid: its dimensions and the spacing of its voxels in mm.
    /// </summary>
    [Serializable]
    public class GridBox
    {
        public Vector3_I32 Dims { get; set; }

        /// <summary>
        /// 1 mm along each axis unless set.
        /// </summary>
        public Vector3 SpacingMm { get; set; } = new Vector3(1, 1, 1);

        public int DimX { get { return Dims.X; } }
        public int DimY { get { return Dims.Y; } }
        public int DimZ { get { return Dims.Z; } }

        public GridBox Copy()
        {
            return (GridBox)MemberwiseClone();
        }
    }
}
