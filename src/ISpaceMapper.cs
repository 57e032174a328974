namespace Zalvevex.WIF
{
    /// <summary>
    /// A mapping between coordinate spaces: Map goes forward and MapBack goes in the opposite
    /// direction.
    /// </summary>
    public interface ISpaceMapper
    {
        Vector3 Map(Vector3 vec);

        Vector3 Map(double x, double y, double z);

        Vector3 MapBack(Vector3 vec);

        Vector3 MapBack(double x, double y, double z);

        /// <summary>
        /// do not support role switch : cant inverse for example einstein transformation
        /// </summary>
        /// <param name="mapper"></param>
        /// <returns></returns>
        ISpaceMapper ConcatenateI(ISpaceMapper mapper);

        ISpaceMapper InverseI();

        void SetToUnity();

        bool IsUnity();

        bool IsUnity(double tolerance);
    }

    /// <summary>
    /// Transforms a 2D point in place.
    /// </summary>
    public interface ITransformation2D
    {
        void Transform(ref double x, ref double y);
        ITransformation2D InverseI();
    }

}
