/*
 * Scenario lifecycle states in order: default values, then scenario values, then starting,
 * running, pausing, continuing, stopping and reloading.
 */
namespace Echo.Scenario {
    public enum ScenarioState {
        NONE,
        INITIALIZING_DEFAULT_VALUES,
        INITIALIZED_DEFAULT_VALUES,
        INITIALIZING_SCENARIO_VALUES,
        INITIALIZED_SCENARIO_VALUES,
        STARTING,
        STARTED,
        PAUSED,
        CONTINUED,
        STOPPED,
        RELOADED
    }
}
