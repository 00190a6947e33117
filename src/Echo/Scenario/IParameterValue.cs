/*
 * Read-only parameter value, covariant in T, carrying its field name, change type and owning
 * actor.
 */
namespace Echo.Scenario {
    public interface IParameterValue<out T> {
        public string fieldName { get; }
        public T value { get; }
        public ChangeType type { get; }
        public int ownerActorNumber { get; }
    }
}
