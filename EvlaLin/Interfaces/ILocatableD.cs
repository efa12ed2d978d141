using OpenTK;

namespace EvlaLin.Interfaces
{
    /// <summary>
    ///   Interface for describing something that has a location in 3D space.
    ///   using double precsion floating point
    /// </summary>
    public interface ILocatableD
    {
        /// <summary>
        ///   3D location full world space using double precision floating point
        /// </summary>
        Vector3d LocationD { get; set; }
    }
}
