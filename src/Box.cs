using System;

namespace Zalvevex.WIF
{
    /// <summary>
    /// An axis-aligned box in continuous space, given by two opposite corners.
    /// </summary>
    [Serializable]
    public class Box
    {
        public Vector3 CornerA { get; set; }
        public Vector3 CornerB { get; set; }

        public Box(Vector3 cornerA, Vector3 cornerB)
        {
            CornerA = cornerA;
            CornerB = cornerB;
        }
    }
}
