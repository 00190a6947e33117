/*
 * Shared compression settings: bit widths held as enum values (SetBits is -1, Disabled is 0, then
 * 16, 32 or 64), when bounds are factored in, and default key-frame intervals.
 */
namespace Photon.Compression {
    public enum CompressLevel {
        SetBits = -1,
        Disabled = 0,
        uint16Low = 16,
        uint32Med = 32,
        uint64Hi = 64,
    }

    public enum FactorBoundsOn {
        EnableDisable,
        AwakeDestroy
    }
    /// <summary>
    /// Each value is the key-frame interval, with Never as 0.
    /// </summary>
    public enum DefaultKeyRate
    {
        Never = 0,
        Every = 1,
        Every2nd = 2,
        Every3rd = 3,
        Every4th = 4,
        Every5th = 5,
        Every10th = 10
    }
}
