/*
 * Sync style: automatic, as state, or as a trigger.
 */
namespace Photon.Compression {
    public enum SyncAs {
        Auto,
        State,
        Trigger
    }
}
