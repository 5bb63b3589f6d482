/*
 * Serializable spline with an id and a Fixed length, answering position, tangent, normal and
 * orientation for a Fixed parameter.
 */
using Util;
public interface ISpline : ISerializable
{
    int Id { get; }    
    Fixed Length { get; }

    FEVector3D GetPositionOnSpline(Fixed param);

    FEVector3D GetTangentToSpline(Fixed param);

    FEVector3D GetNormalToSpline(Fixed param);

    FEQuaternion GetOrientationOnSpline(Fixed param);
}
