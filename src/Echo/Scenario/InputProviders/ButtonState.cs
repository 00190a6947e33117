/*
 * Button input states: Released, which is 0 and the default, then Pressed and Held.
 */
namespace Echo.Scenario.InputProviders {
    public enum ButtonState {
        Released, Pressed, Held
    }
}
