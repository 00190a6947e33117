/*
 * The same bit widths as LiteFloatCompressType, from 2 to 32, each value equal to its bit count.
 */
namespace Photon.Compression {
    public enum NormalizedFloatCompression {
        Bits2 = 2,
        Bits3 = 3,
        Bits4 = 4,
        Bits5 = 5,
        Bits6 = 6,
        Bits7 = 7,
        Bits8 = 8,
        Bits9 = 9,
        Bits10 = 10,
        Bits12 = 12,
        Bits14 = 14,
        Half16 = 16,
        Full32 = 32
    }
}
