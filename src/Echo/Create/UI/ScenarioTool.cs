/*
 * Scenario creation tools; Spider is the only member, with value 0.
 */
namespace Echo.Create.UI {
    public enum ScenarioTool {
        Spider,
    }
}
