using OpenTK;

namespace EvlaLin.Interfaces
{
    /// <summary>
    ///   Interface for describing something that has a location in 3D space, as well
    ///   as an orientation and scale. Also has a model matrix which contains the
    ///   complete transform of this object from origin.
    /// </summary>
    public interface IPlaceable : ILocatable
    {
        /// <summary>
        /// Orientation of of this object as a quaternion.
        /// </summary>
        Quaternion Orientation { get; set; }

        /// <summary>
        /// Scale of this object. Essentially the diameter of its bounding sphere.
        /// </summary>
        Vector3 Scale { get; set; }

        /// <summary>
        /// Model matrix which describes the translation, rotation and scaling from origin of
        /// this object.
        /// </summary>
        Matrix4 ModelMatrix { get; set; }
    }
}
