/// <summary>
/// Lists the animatable properties by name.
/// </summary>
public enum LeanProp
{
    position,
    localPosition,
    x,
    y,
    z,
    localX,
    localY,
    localZ,
    scale,
    color
}
