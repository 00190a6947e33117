/// <summary>
/// Rotation reference frame: World, which is 0 and the default, or Local.
/// </summary>
public enum RotationSpace {
    World, Local
}
