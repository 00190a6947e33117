/*
 * When a value is set relative to a callback: never, after it, or before it.
 */
namespace Photon.Compression {
    public enum SetValueTiming {
        Never = 0,
        AfterCallback = 1,
        BeforeCallback = 2
    }
}
