/*
 * Handling of out-of-range values: clamp (0) or loop (1).
 */
namespace Photon.Compression {
    public enum LiteOutOfBoundsHandling {
        Clamp = 0,
        Loop = 1
    }
}
