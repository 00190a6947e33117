/*
 * Packing contract for StringBuilder fields. Pack writes into a byte buffer, given the previous
 * value, while Unpack reads back from it. Both share the bit position by ref, take a frame id and
 * flags, and return SerializationFlags.
 */
using System.Text;

namespace Photon.Compression.Internal {
    [PackSupportedTypes(typeof(StringBuilder))]
    public interface IPackStringBuilder {
        public SerializationFlags Pack(ref StringBuilder value, StringBuilder preValue, byte[] buffer,
            ref int bitposition, int frameId, SerializationFlags writeFlags);

        public SerializationFlags Unpack(ref StringBuilder value, byte[] buffer, 
            ref int bitposition, int frameId, SerializationFlags writeFlags);
    }
}
