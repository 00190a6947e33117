/*
 * Toggle input state; Off is 0 and therefore the default.
 */
namespace Echo.Scenario.InputProviders {
    public enum ToggleState {
        Off, On
    }
}
