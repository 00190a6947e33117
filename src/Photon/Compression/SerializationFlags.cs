/*
 * Power-of-two values that combine with bitwise OR; for example, HasContent | Force is 3.
 */
namespace Photon.Compression {
    public enum SerializationFlags {
        None = 0,
        HasContent = 1,
        Force = 2,
        ForceReliable = 4,
        SendToSelf = 8,
        NewConnection = 16,
        IsComplete = 32,
    }
}
