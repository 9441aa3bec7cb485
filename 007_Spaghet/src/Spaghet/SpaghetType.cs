namespace Spaghet
{
    /// <summary>
    /// Numbers are shared with RandomValueType, so Int, Float, Int3 and Float3 must keep 1 to 4.
    /// </summary>
    public enum SpaghetType
    {
        Void = 0,
        /// <summary>
        /// Unsigned Integer.
        /// </summary>
        Int = 1,
        /// <summary>
        /// Floating point number.
        /// </summary>
        Float = 2,
        /// <summary>
        /// Triple Unsigned Integer.
        /// </summary>
        Int3 = 3,
        /// <summary>
        /// Triple Floating point number. 
        /// </summary>
        Float3 = 4,
        /// <summary>
        /// Represents a single-dimensional animation curve.
        /// The curve is not a value in itself, but instead must be sampled at a particular point to yield a value.  
        /// </summary>
        Curve = 5,
        /// <summary>
        /// This type will be inferred/excluded from all inputs and outputs. Add Sequence moderators as needed if this value is found to points.
        /// </summary>
        Unknown = int.MaxValue
    }
}
