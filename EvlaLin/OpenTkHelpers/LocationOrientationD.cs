/*
 * Holds a double-precision location and orientation, both starting at zero.
 */
using OpenTK;
using EvlaLin.MathAndStats;

namespace EvlaLin.OpenTkHelpers
{
    public class LocationOrientationD
    {
        public Vector3d Location = Vector3d.Zero;
        public Vector3d Orientation = Vector3d.Zero;
    }
}
