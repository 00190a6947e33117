/*
 * Only selection takes an entry, so duplicate and delete act on state the implementer holds.
 */
namespace Echo.Create.UI {
    public interface IScenarioListEntryManager {
        public void SelectScenario(ScenarioEntry scenarioEntryData);
        public void DeselectScenario();
        public void DuplicateScenario();
        public void DeleteScenario();
    }
}
