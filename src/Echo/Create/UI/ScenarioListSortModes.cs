/*
 * Ways to sort the scenario list: by title, model or date.
 */
namespace Echo.Create.UI {
    public enum ScenarioListSortModes {
        TITLE,
        MODEL,
        DATE,
    }
}
