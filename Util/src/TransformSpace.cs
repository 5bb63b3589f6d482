/// <summary>
/// Chooses local space (zero) or world space, which is implicitly one.
/// </summary>
public enum TransformSpace
{
    Local = 0,
    World
}
