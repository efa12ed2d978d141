using OpenTK;

namespace ImageProcessing.DeformationFilter
{
    /// <summary>
    /// A geometric deformation model: T(dest) = src, inv(T)(src) = dest (see DeformModelBase).
    /// </summary>
    public interface IDeformModel
    {
        Vector2d Trans(Vector2d aDstPoint, Vector2d aDstSize);
        Vector2d InvTrans(Vector2d aSrcPoint, Vector2d aSrcSize);
        IDeformMap ComputeDeformMap(DeformImageProps aSrcProps, DeformImageProps aDestProps);
    }
}
