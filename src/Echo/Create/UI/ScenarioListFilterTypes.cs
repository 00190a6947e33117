/*
 * Filter categories for the scenario list: concept, templates or live scenarios.
 */
namespace Echo.Create.UI {
    public enum ScenarioListFilterTypes {
        CONCEPT,
        TEMPLATES,
        LIVE,
    }
}
