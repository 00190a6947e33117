/*
 * States of the explore client in three groups: startup and waiting for a guide, lobby loading,
 * and the scenario lifecycle from waiting through stopped.
 */
namespace Echo {
    public enum ExploreState {
        STARTING,
        WAITING_FOR_CONNECTION_WITH_GUIDE,

        LOADING_LOBBY,
        LOADED_LOBBY,

        WAITING_FOR_SCENARIO,
        PREPARING_SCENARIO,
        PREPARED_SCENARIO,
        LOADING_SCENARIO,
        LOADED_SCENARIO,
        PLAYING_SCENARIO,
        PAUSED_SCENARIO,
        CONTINUED_SCENARIO,
        STOPPED_SCENARIO
    }
}
