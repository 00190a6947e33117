/*
 * Handle input states at either end of its travel: AtMin or AtMax.
 */
namespace Echo.Scenario.InputProviders {
    public enum HandleState {
        AtMin, AtMax
    }
}
