using OpenTK;

namespace EvlaLin.Interfaces
{
    /// <summary>
    ///   Interface for describing something that has a location in 3D space.
    /// </summary>
    public interface ILocatable
    {
        /// <summary>
        /// 3D location full world space.
        /// </summary>
        Vector3 Location { get; set; }
    }
}
