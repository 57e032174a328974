/*
 * Maps points by a scale, a row-major 3x3 rotation and a translation, and maps them back by
 * undoing the translation and scale and then applying the transposed rotation. ConcatenateI and
 * InverseI build new mappers from the same three parts, while SetToUnity and IsUnity reset to and
 * test against the identity. The three-argument constructor clones the rotation array, so later
 * changes to the caller's array do not reach the mapper.
 */
using System;

namespace Zalvevex.WIF
{
    /// <summary>
    /// A similarity transform: Map(p) = Scale * Rotation * p + Translation, with Rotation a 3x3
    /// orthonormal matrix stored row by row.
    /// </summary>
    [Serializable]
    public class SpaceMapperSimilarity : ISpaceMapper
    {
        public double Scale;
        public double[] Rotation;
        public Vector3 Translation;

        /// <summary>
        /// The identity mapping.
        /// </summary>
        public SpaceMapperSimilarity()
        {
            SetToUnity();
        }

        public SpaceMapperSimilarity(double scale, double[] rotation, Vector3 translation)
        {
            Scale = scale;
            Rotation = (double[])rotation.Clone();
            Translation = translation;
        }

        public Vector3 Map(Vector3 vec)
        {
            return Map(vec.X, vec.Y, vec.Z);
        }

        public Vector3 Map(double x, double y, double z)
        {
            var r = Rotation;
            return new Vector3(
                Scale * (r[0] * x + r[1] * y + r[2] * z) + Translation.X,
                Scale * (r[3] * x + r[4] * y + r[5] * z) + Translation.Y,
                Scale * (r[6] * x + r[7] * y + r[8] * z) + Translation.Z);
        }

        public Vector3 MapBack(Vector3 vec)
        {
            return MapBack(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// The inverse of an orthonormal rotation is its transpose.
        /// </summary>
        public Vector3 MapBack(double x, double y, double z)
        {
            var r = Rotation;
            // The steps run in reverse order to Map: translation first, then the scale; a zero
            // Scale gives infinite or NaN components.
            x = (x - Translation.X) / Scale;
            y = (y - Translation.Y) / Scale;
            z = (z - Translation.Z) / Scale;
            return new Vector3(r[0] * x + r[3] * y + r[6] * z, r[1] * x + r[4] * y + r[7] * z, r[2] * x + r[5] * y + r[8] * z);
        }

        /// <summary>
        /// The mapping that applies this one first, then mapper, which must be a
        /// SpaceMapperSimilarity too.
        /// </summary>
        public ISpaceMapper ConcatenateI(ISpaceMapper mapper)
        {
            // Any other ISpaceMapper type makes the cast throw InvalidCastException; a null mapper
            // passes the cast and fails at other.Rotation.
            var other = (SpaceMapperSimilarity)mapper;
            double[] rotation = new double[9];
            // The new rotation is other.Rotation times Rotation: entry (i, j) sums row i of the
            // other with column j of this over k, and the fresh array starts at zero so +=
            // accumulates.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        rotation[i * 3 + j] += other.Rotation[i * 3 + k] * Rotation[k * 3 + j];
            // Applying this and then other gives other.Scale*other.R*(Scale*R*p + T) + other.T, so
            // the scales multiply and the new translation is T mapped by other; scale 2 with
            // translation (1,0,0), followed by scale 3 with identity rotation and no translation,
            // gives scale 6 and translation (3,0,0).
            return new SpaceMapperSimilarity(other.Scale * Scale, rotation, other.Map(Translation));
        }

        public ISpaceMapper InverseI()
        {
            var r = Rotation;
            double[] transposed = { r[0], r[3], r[6], r[1], r[4], r[7], r[2], r[5], r[8] };
            // With a zero translation, inverse.Map(Translation) is just the scaled, transposed
            // rotation of T, so negating it gives the translation -(1/Scale)*R^T*T.
            var inverse = new SpaceMapperSimilarity(1 / Scale, transposed, Vector3.V000);
            inverse.Translation = Vector3.V000 - inverse.Map(Translation);
            return inverse;
        }

        public void SetToUnity()
        {
            Scale = 1;
            Rotation = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            Translation = Vector3.V000;
        }

        public bool IsUnity()
        {
            return IsUnity(0);
        }

        public bool IsUnity(double tolerance)
        {
            // The squared length is compared with the squared tolerance; a tolerance of 0 demands
            // an exact identity.
            bool isUnity = Math.Abs(Scale - 1) <= tolerance && Translation.LengthSquared() <= tolerance * tolerance;
            // i % 4 == 0 picks indices 0, 4 and 8, the diagonal of the row-major matrix.
            for (int i = 0; i < 9; i++)
                isUnity &= Math.Abs(Rotation[i] - (i % 4 == 0 ? 1 : 0)) <= tolerance;
            return isUnity;
        }

        public int DataHash()
        {
            return Scale.DataHash() ^ Rotation.DataHash() ^ Translation.DataHash();
        }
    }
}
