/*
 * Declares pack inclusion modes and indicator-bit options, plus a packing contract for a List of
 * struct elements. Pack writes a list against the previous one, and Unpack reads it back guided by
 * a BitArray mask. Each carries a by-ref bit position and returns SerializationFlags.
 */
using Photon.Utilities;
using System.Collections;
using System.Collections.Generic;

namespace Photon.Compression {
    public enum DefaultPackInclusion
    {
        Explicit,
        AllPublic
    }

    public enum IndicatorBits {
        None = 0,
        IsZero = 1,
        IsZeroMidMinMax = 2
    }
}

namespace Photon.Compression.Internal {
    [PackSupportedTypes(typeof(List<>))]
    public interface IPackList<T> where T : struct {
        SerializationFlags Pack(ref List<T> value, List<T> prevvalue, byte[] buffer, ref int bitposition, int frameId, SerializationFlags writeFlags);
        SerializationFlags Unpack(ref List<T> value, BitArray mask, byte[] buffer, ref int bitposition, int frameId, SerializationFlags writeFlags);
    }
}
