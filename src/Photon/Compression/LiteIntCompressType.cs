/*
 * Integer packing modes: signed, unsigned or within a range.
 */
namespace Photon.Compression {
    public enum LiteIntCompressType {
        PackSigned = 0,
        PackUnsigned = 1,
        Range = 2,
    }
}
