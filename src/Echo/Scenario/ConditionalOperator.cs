/*
 * Logical operator that joins conditions: AND or OR.
 */
namespace Echo.Scenario {
    public enum ConditionalOperator {
        AND,
        OR,
    }
}
