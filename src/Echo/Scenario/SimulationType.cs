/*
 * Kind of simulation passed with IScenarioDataProvider.ScenarioEvaluated: by the scenario or by a
 * user.
 */
namespace Echo.Scenario {
    public enum SimulationType {
        SCENARIO_SIMULATED,
        USER_SIMULATED
    }
}
