/*
 * Key-frame rate whose value is the interval; it mirrors DefaultKeyRate and adds UseDefault at -1.
 */
namespace Photon.Compression {
    public enum KeyRate {
        UseDefault = -1,
        Never = 0,
        Every = 1,
        Every2nd = 2,
        Every3rd = 3,
        Every4th = 4,
        Every5th = 5,
        Every10th = 10
    }
}
