/*
 * Voice chat connection status; UNINITIALIZED is 0 and the default.
 */
namespace Echo {
    public enum VoiceChatStatus {
        UNINITIALIZED,
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
    }
}
