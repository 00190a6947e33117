/*
 * Read-only contract for a display that shows one scenario entry.
 */
namespace Echo.Create.UI {
    public interface ICreateScenarioDisplay {
        public ScenarioEntry DisplayedEntry { get; }
    }
}
