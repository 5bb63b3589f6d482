/// <summary>
/// Four transform kinds, implicitly numbered 0 to 3 from Parent to Position.
/// </summary>
public enum TransformType
{
    Parent,
    Scale,
    Rotation,
    Position
}
