/*
 * Results of an attempt to connect to a guide session; SUCCESS is the last of the seven values.
 */
namespace Echo {
    public enum ConnectToGuideResult {
        INVALID_SESSION_ID,
        SESSION_BEING_PREPARED,
        MAX_PLAYERS_REACHED,
        SCENARIO_ALREADY_STARTED,
        CONTENT_MISMATCH,
        APP_VERSION_MISMATCH,
        SUCCESS,
    }
}
