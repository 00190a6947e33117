/// <summary>
/// World axis choice: X, Y or Z, with X as the default.
/// </summary>
public enum WorldAxis {
    X, Y, Z
}
